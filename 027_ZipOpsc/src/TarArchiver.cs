/*
 * Reads and writes tar archives, optionally wrapped in a second stream format chosen by
 * IsCancelled or streamMode. Save walks the selected Entries through WriteTarEntry, which emits a
 * 512-byte header from BuildHeader, the file bytes and zero padding to the next 512 boundary, then
 * Save appends Mode zero bytes as a trailer. Open runs ReadHeaders: when a wrapper flag is set,
 * ExtractToTemp first unpacks the source into a temp file through a helper writer, then ReadHeader
 * is called at each 512-aligned offset and Entries is rebuilt to match Headers index for index.
 * ExtractEntry then reads entry data from ArchiveStream at the offsets recorded in Headers. Temp
 * files are collected in state.TempFiles and deleted by Release.
 */
using FenreNix;
using System;
using System.Collections;
using System.IO;

namespace ZipOpsc
{
	internal sealed class TarArchiver : ArchiveExtractor, IBlockWriter, IOffsetHandler, IPositionSeeker
	{
		internal static void ConfigureKeySize<T0>(T0 algorithm, int blockSize, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			algorithm.BlockSize = blockSize;
		}

		internal static long SeekStream<T0>(T0 stream, long position, SeekOrigin origin, int key1, int key2) where T0 : Stream
		{
			return stream.Seek(position, origin);
		}

		/// <summary>
		/// Stream that headers and entry data are read from; it is replaced by Flush and by
		/// ReadHeaders, and ExtractEntry reads entry data from it by absolute offset.
		/// </summary>
		internal ArchiveStream ArchiveStream;

		/// <summary>
		/// TarHeader objects in archive order, filled by ReadHeaders; index i matches Entries index
		/// i, and Process sets it back to null.
		/// </summary>
		internal ObjectList Headers;

		/// <summary>
		/// When true, Save wraps the output in an AesEncryptStream sized by BlockSize, and
		/// ReadHeaders unpacks the source through ZipSaveOperation into a temp file first.
		/// </summary>
		private bool streamMode;

		private bool permissionsEnabled;

		/// <summary>
		/// Full name of the temp file made by ExtractToTemp; Flush and ReadHeaders reopen it when
		/// IsCancelled or streamMode is set.
		/// </summary>
		internal string tempFile;

		/// <summary>
		/// Holds a ZipException caught in SeekPosition or SeekTo; ExtractToTemp clears it before
		/// running a helper and throws it afterwards.
		/// </summary>
		internal ZipException pendingError;

		/// <summary>
		/// Non-null only while ExtractToTemp runs its helper, so Abort can forward the abort to it;
		/// secondaryWriter follows the same rule.
		/// </summary>
		internal ZipArchiveWorker tarWriter;

		internal ZipSaveOperation secondaryWriter;

		/// <summary>
		/// Shared flags KeepOpen and LastModified, passed between Commit, FinishInput and Flush,
		/// plus the list of temp files that Release deletes.
		/// </summary>
		private ArchiveState state = new ArchiveState();

		// gzip wrapping, its progress text, the pending-close flag and the trailer length
		internal bool IsCancelled;
		internal string ProgressText;
		internal bool IsSilent;
		internal int Mode;

		/// <summary>
		/// Defaults: BlockSize 9, a 1024-byte zero trailer in Mode, no wrapping and no temp path.
		/// events becomes the progress Callback only when it implements IChunkWriter.
		/// </summary>
		public TarArchiver(object events, object owner)
			: base(owner)
		{
			IsCancelled = false;
			streamMode = false;
			BlockSize = 9;
			state.KeepOpen = false;
			permissionsEnabled = false;
			tempFile = "";
			ProgressText = "";
			IsSilent = false;
			state.LastModified = 0L;
			Mode = 1024;
			state.TempFiles = new ArrayList();
			pendingError = null;
			tarWriter = null;
			secondaryWriter = null;
			if (events is IChunkWriter)
			{
				((ArchiveCompressor)this).Callback = (IChunkWriter)events;
			}
			ownsHandle = true;
		}

		/// <summary>
		/// Clears the archive path, ignoring any error from that, then removes every temp file made
		/// by CreateTempFile. The list is emptied afterwards, so a second call has nothing left to
		/// delete.
		/// </summary>
		public override void Release(bool value)
		{
			try
			{
				this.SetArchivePath("");
			}
			catch (Exception)
			{
			}
			object enumerator = TextBuilder.EnumerateList<ArrayList>(this.state.TempFiles, 'Î', 178);
			try
			{
				while (((IEnumerator)enumerator).MoveNext())
				{
					FileEntry file = (FileEntry)((IEnumerator)enumerator).Current;
					file.TryRemove();
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			this.state.TempFiles.Clear();
		}

		/// <summary>
		/// Sends a written block to ReportProgress together with the running BytesProcessed. Save
		/// hands this object to GzipWriter and AesEncryptStream when Streaming is set.
		/// </summary>
		public void WriteBlock(byte[] data, int offset, int count)
		{
			ReportProgress(data, count, ((ArchiveCompressor)this).ArchivePath, BytesProcessed);
		}

		/// <summary>
		/// Reads from the current stream position up to a NUL byte and maps each byte to one char;
		/// bytes 'a','b',0 give "ab". End of stream before the NUL throws IOException.
		/// </summary>
		private string ReadNullTerminatedString()
		{
			string text = "";
			int value;
			while ((value = this.ArchiveStream.ReadByte()) > 0)
			{
				text = (string)TripleTeaEncryptor.ConcatPair<object, object>(text, (char)(byte)value, 365, 307);
			}
			if (value == -1)
			{
				throw new IOException("Expected null character not found.");
			}
			return text;
		}

		/// <summary>
		/// Seeks to offset and reads exactly length bytes. Digits '0'..'7' are accumulated in base
		/// 8, while spaces and NULs anywhere in the field are skipped, so "0000644 " gives 420. Any
		/// other byte throws error 103.
		/// </summary>
		private long ReadOctal(long offset, int length)
		{
			long value = 0L;
			this.ArchiveStream.Seek(offset);
			for (int i = 0; i < length; i++)
			{
				byte digit = (byte)this.ArchiveStream.ReadByte();
				if (digit >= 48 && digit <= 55)
				{
					value = value * 8L + (digit - 48);
				}
				else if (digit != 32 && digit != 0)
				{
					throw new ZipException(103, "A numeric field in the header contains non-numeric data.");
				}
			}
			return value;
		}

		/// <summary>
		/// Builds the base-8 digits of value from least significant upward, putting each new digit
		/// in front; 420 gives "644". Zero needs its own case because the loop would not run and
		/// would return an empty string.
		/// </summary>
		private string ToOctalString(long value)
		{
			if (value == 0L)
			{
				return "0";
			}
			string text = "";
			while (value != 0L)
			{
				long quotient = value / 8L;
				text = (string)TripleTeaEncryptor.ConcatPair<object, object>(value - quotient * 8L, text, 98, 60);
				value = quotient;
			}
			return text;
		}

		/// <summary>
		/// Skips the 512-byte header plus size data bytes, then rounds up to a 512 boundary: offset
		/// 0 with size 100 ends at 612 and gives 1024. It returns -1 when that offset is at or past
		/// the end of the stream, which ends the scan in ReadHeaders.
		/// </summary>
		private long NextHeaderOffset(long offset, long size)
		{
			long next;
			long end = offset + 512L + size;
			long remainder = end % 512L;
			if (remainder == 0L)
			{
				next = end;
			}
			else
			{
				next = end + (512L - remainder);
			}
			if (next < this.ArchiveStream.GetLength())
			{
				return next;
			}
			return -1L;
		}

		/// <summary>
		/// Octal zero field for the uid and gid slots: for length 8 it is five spaces, '0', a space
		/// and a NUL.
		/// </summary>
		private byte[] CreateBlankField(int length)
		{
			byte[] field = new byte[length];
			for (int i = 0; i < length; i++)
			{
				field[i] = 32;
			}
			field[length - 3] = 48;
			field[length - 1] = 0;
			return field;
		}

		/// <summary>
		/// Right-aligns the octal digits so they end just before the final byte, which is a space;
		/// leading bytes stay spaces. With length 12 at most 11 digits fit, which is values below
		/// 8^11 = 8589934592, the limit BuildHeader tests before falling back to FormatBinary.
		/// </summary>
		private byte[] FormatOctal(long value, int length)
		{
			byte[] field = new byte[length];
			for (int i = 0; i < length - 1; i++)
			{
				field[i] = 32;
			}
			field[length - 1] = 32;
			string text = ToOctalString(value);
			if (Bzip2Decoder.GetTextLength<string>(text, 1009, 930) > length - 1)
			{
				throw new IOException("Value too large");
			}
			ZipUtilities.CopyBlock(PemEncoding.EncodeDefault(text), 0, field, length - 1 - Bzip2Decoder.GetTextLength<string>(text, 701, 750), Bzip2Decoder.GetTextLength<string>(text, 619, 568));
			return field;
		}

		/// <summary>
		/// Eight-byte checksum field: up to six octal digits right-aligned to end at index 5, a NUL
		/// at index 6 and a space at index 7. Seven or more digits throw IOException.
		/// </summary>
		private byte[] FormatChecksum(long value)
		{
			byte[] field = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				field[i] = 32;
			}
			field[6] = 0;
			string text = ToOctalString(value);
			if (Bzip2Decoder.GetTextLength<string>(text, 495, 444) > 6)
			{
				throw new IOException("Checksum too large");
			}
			ZipUtilities.CopyBlock(PemEncoding.EncodeDefault(text), 0, field, 6 - Bzip2Decoder.GetTextLength<string>(text, 662, 709), Bzip2Decoder.GetTextLength<string>(text, 836, 791));
			return field;
		}

		/// <summary>
		/// Adds up every header byte plus 256. BuildHeader calls this while the checksum field at
		/// 148 is still all zeros, and the tar checksum counts that field as eight spaces (8 × 32 =
		/// 256), so the extra 256 stands in for it.
		/// </summary>
		internal long ComputeChecksum(byte[] header)
		{
			long sum = 0L;
			for (int i = 0; i < header.Length; i++)
			{
				sum += header[i];
			}
			return sum + 256L;
		}

		/// <summary>
		/// Base-256 numeric form: 0x80 in the first byte, three zero bytes, then value as 8
		/// big-endian bytes in bytes 4 to 11. IsBinaryNumber and ReadBinaryNumber read the same
		/// layout back.
		/// </summary>
		private byte[] FormatBinary(long value)
		{
			byte[] field = new byte[12];
			field[0] = 128;
			field[1] = field[2] = field[3] = 0;
			for (int i = 0; i < 8; i++)
			{
				field[11 - i] = (byte)(value & 255L);
				value >>= 8;
			}
			return field;
		}

		/// <summary>
		/// Fills a zeroed 512-byte block: name at 0, mode at 100, uid and gid at 108 and 116, size
		/// at 124, time at 136, checksum at 148, type byte at 156 and link name at 157. Names and
		/// link names over 99 bytes raise error 103. entry.Mode must hold at least 8 bytes, because
		/// 8 are copied.
		/// </summary>
		private byte[] BuildHeader(TarHeader entry)
		{
			byte[] header = new byte[512];
			for (int i = 0; i < 512; i++)
			{
				header[i] = 0;
			}
			byte[] name = PemEncoding.EncodeDefault(entry.Name);
			if (name.Length > 99)
			{
				this.ThrowError(103, "Compressed name of file is too long for tar header.");
			}
			ZipUtilities.CopyBlock(name, 0, header, 0, name.Length);
			ZipUtilities.CopyBlock(entry.Mode, 0, header, 100, 8);
			ZipUtilities.CopyBlock(CreateBlankField(8), 0, header, 108, 8);
			ZipUtilities.CopyBlock(CreateBlankField(8), 0, header, 116, 8);
			// Sizes below 8^11 fit the 11-digit octal field; larger ones switch to the binary
			// form.
			if (entry.Size < 8589934592L)
			{
				ZipUtilities.CopyBlock(FormatOctal(entry.Size, 12), 0, header, 124, 12);
			}
			else
			{
				ZipUtilities.CopyBlock(FormatBinary(entry.Size), 0, header, 124, 12);
			}
			// ModifiedTime is in milliseconds, while the header stores whole seconds.
			long seconds = entry.ModifiedTime / 1000L;
			if (seconds < 8589934592L)
			{
				ZipUtilities.CopyBlock(FormatOctal(seconds, 12), 0, header, 136, 12);
			}
			else
			{
				ZipUtilities.CopyBlock(FormatBinary(seconds), 0, header, 136, 12);
			}
			// Type byte '2' marks a symlink, '1' a hard link and '5' a directory. A symlink name
			// takes priority over a hard link name, and any other entry keeps the zero type byte.
			if (!EncodingGuard.CompareStrings<string, string>(entry.SymLinkName, "", 733, '˔'))
			{
				header[156] = 50;
				byte[] link = PemEncoding.EncodeDefault(entry.SymLinkName);
				if (link.Length > 99)
				{
					this.ThrowError(103, "SymLink name of file is too long for tar header.");
				}
				ZipUtilities.CopyBlock(link, 0, header, 157, link.Length);
			}
			else if (!EncodingGuard.CompareStrings<string, string>(entry.HardLinkName, "", 426, 'ƣ'))
			{
				header[156] = 49;
				byte[] link = PemEncoding.EncodeDefault(entry.HardLinkName);
				if (link.Length > 99)
				{
					this.ThrowError(103, "HardLink name of file is too long for tar header.");
				}
				ZipUtilities.CopyBlock(link, 0, header, 157, link.Length);
			}
			else if (entry.IsDirectory)
			{
				header[156] = 53;
			}
			// The checksum must be computed last, after every other field has been written,
			// because it sums the whole block.
			long checksum = ComputeChecksum(header);
			ZipUtilities.CopyBlock(FormatChecksum(checksum), 0, header, 148, 8);
			return header;
		}

		public TrackedArrayList GetEntryList()
		{
			return this.Entries;
		}

		/// <summary>
		/// With a wrapper flag set, KeepOpen makes the next Flush return early. For a file source
		/// it calls Flush on ArchiveStream, sets IsSilent and records the file's modified time, so
		/// that Flush can tell later whether the file has changed.
		/// </summary>
		protected internal override void Commit()
		{
			if (IsCancelled || streamMode)
			{
				this.state.KeepOpen = true;
			}
			else if (InputStream == null)
			{
				this.ArchiveStream.Flush();
				IsSilent = true;
				this.state.LastModified = new FileEntry(((ArchiveCompressor)this).ArchivePath).GetModifiedTime();
			}
		}

		/// <summary>
		/// When Commit set IsSilent and KeepOpen is clear, only IsSilent is cleared and
		/// ArchiveStream is left as it is. Otherwise Flush is called on ArchiveStream and KeepOpen
		/// is cleared. In both cases LastModified goes back to 0.
		/// </summary>
		protected internal void FinishInput()
		{
			if (IsSilent && !this.state.KeepOpen)
			{
				IsSilent = false;
			}
			else
			{
				this.ArchiveStream.Flush();
				this.state.KeepOpen = false;
			}
			this.state.LastModified = 0L;
		}

		/// <summary>
		/// Prepares ArchiveStream for reading again. A caller-supplied InputStream is just rewound
		/// to 0. Otherwise the temp file or the archive file is reopened, and headers are read
		/// again when State is not 1 and the file's modified time differs from the one Commit
		/// recorded; a recorded time of 0 differs from any nonzero time.
		/// </summary>
		protected internal override void Flush()
		{
			IsSilent = false;
			if (this.state.KeepOpen)
			{
				return;
			}
			if (!IsCancelled && !streamMode && InputStream != null)
			{
				this.ArchiveStream.Seek(0L);
				return;
			}
			FileEntry file = new FileEntry(IsCancelled || streamMode ? tempFile : ((ArchiveCompressor)this).ArchivePath);
			this.ArchiveStream = new ArchiveStream(file, "r");
			if (State != 1 && this.state.LastModified != file.GetModifiedTime())
			{
				try
				{
					ReadHeaders();
				}
				catch (IOException)
				{
					// ArchiveStream is flushed before the IOException is rethrown, so the stream
					// opened just above is not left as it is.
					this.ArchiveStream.Flush();
					throw;
				}
			}
		}

		public void SetInputSource(ReadStream stream)
		{
			InputStream = stream;
		}

		public void SetOutputTarget(ReadStream stream)
		{
			Output = stream;
		}

		/// <summary>
		/// Like the other setters guarded by EnsureMasterThread, this throws error 125 instead of
		/// changing the flag when that check returns true.
		/// </summary>
		public void SetPassthrough(bool value)
		{
			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				this.ThrowError(125, "Component is busy.");
			}
			IsCancelled = value;
		}

		public bool IsStreamMode()
		{
			return streamMode;
		}

		public void SetStreamMode(bool value)
		{
			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				this.ThrowError(125, "Component is busy.");
			}
			streamMode = value;
		}

		/// <summary>
		/// Returns BlockSize, the value Save passes to AesEncryptStream.
		/// </summary>
		public int PopMasterThread()
		{
			return BlockSize;
		}

		public void SetBlockSize(int value)
		{
			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				this.ThrowError(125, "Component is busy.");
			}
			BlockSize = value;
		}

		public bool ArePermissionsEnabled()
		{
			return permissionsEnabled;
		}

		/// <summary>
		/// Passing true always throws error 131, so this setter can only store false.
		/// </summary>
		public void SetPermissionsEnabled(bool value)
		{
			if (value)
			{
				throw new ZipException(131, "Tar permissions not supported in .NET.");
			}
			permissionsEnabled = value;
		}

		/// <summary>
		/// Writes one entry's header, data and padding to output, or only reports progress when
		/// output is null. Link entries are written as a header alone, with size 0 and the current
		/// time.
		/// </summary>
		private void WriteTarEntry(int index, ReadStream output)
		{
			FileItem item = (FileItem)this.Entries.ItemAt(index);
			string path = item.GetPath();
			TarHeader header = new TarHeader();
			header.Name = StripDrive(item.GetName());
			bool isPlain = EncodingGuard.CompareStrings<string, string>(item.GetSymLink(), "", 805, '̬') && EncodingGuard.CompareStrings<string, string>(item.GetHardLink(), "", 35, '*');
			byte[] headerBytes;
			if (!isPlain)
			{
				header.Size = 0L;
				header.ModifiedTime = ZipUtilities.GetUnixTimeMilliseconds();
				header.SymLinkName = item.GetSymLink();
				header.HardLinkName = item.GetHardLink();
				headerBytes = BuildHeader(header);
				if (output != null)
				{
					output.Write(headerBytes);
				}
				if (Streaming)
				{
					ReportProgress(headerBytes, headerBytes.Length, ((ArchiveCompressor)this).ArchivePath, BytesProcessed);
				}
				return;
			}
			// accept[0] is read again after ReportFailure, so the value it holds after that call
			// decides whether the entry is skipped.
			bool[] accept = new bool[1];
			accept[0] = verifyLocalFile(path, index);
			ReportFailure(index, accept);
			if (!accept[0])
			{
				return;
			}
			FileEntry file = new FileEntry(path);
			object source = item.GetInputStream();
			object mode = item.GetMode();
			if (mode is byte[])
			{
				header.Mode = (byte[])mode;
			}
			// The size comes from one of three places: 0 for a directory, the stream length when
			// the item supplies its own ReadStream, and otherwise the file size on disk. Negative
			// times are clamped to 0 below.
			if (file.IsDirectory())
			{
				header.Size = 0L;
				header.ClearData();
				header.IsDirectory = true;
				header.ModifiedTime = file.GetModifiedTime();
			}
			else if (source is ReadStream)
			{
				header.Size = ((ReadStream)source).GetLength();
				header.ModifiedTime = DateTimeConverter.ToUnixMilliseconds(item.GetModifiedTime());
			}
			else
			{
				header.Size = file.GetSize();
				header.ModifiedTime = file.GetModifiedTime();
			}
			if (header.ModifiedTime < 0L)
			{
				header.ModifiedTime = 0L;
			}
			item.SetSize(header.Size);
			item.SetCompressedSize(header.Size);
			// Fails with error 111 only when there is neither a supplied stream nor a file on
			// disk.
			if ((ReadStream)source == null && !file.Exists())
			{
				throw new ZipException(111, PathHelper.Concat<string, string>("File not found: ", path, 467, 436));
			}
			headerBytes = BuildHeader(header);
			if (output != null)
			{
				output.Write(headerBytes);
			}
			// When a wrapper is active it reports the written bytes itself through this object, so
			// raw header bytes are reported here only without wrapping.
			if (!IsCancelled && !streamMode && Streaming)
			{
				ReportProgress(headerBytes, headerBytes.Length, ((ArchiveCompressor)this).ArchivePath, BytesProcessed);
			}
			if (file.IsDirectory())
			{
				return;
			}
			byte[] buffer = new byte[ArchiveCompressor.BufferSize];
			int read = 0;
			if (source == null)
			{
				source = new FileStreamOpener(path);
			}
			int padding = 0;
			// Read returning -1 marks the end of the source; the loop also stops once Aborted is
			// set.
			while ((read = ((ReadStream)source).Read(buffer, 0, ArchiveCompressor.BufferSize)) != -1 && !Aborted)
			{
				BytesProcessed = BytesProcessed + read;
				if (!Streaming)
				{
					ReportProgress(null, 0, ((ArchiveCompressor)this).ArchivePath, BytesProcessed);
				}
				else if (!IsCancelled && !streamMode)
				{
					ReportProgress(buffer, read, ((ArchiveCompressor)this).ArchivePath, BytesProcessed);
				}
				if (output != null)
				{
					output.Write(buffer, 0, read);
				}
				// padding tracks how many bytes remain to the next 512 boundary: a first read of
				// 1300 bytes gives (512 + 1300) % 512 = 276, so padding is 236, and 1300 + 236 =
				// 1536 = 3 × 512.
				padding = 512 - ((512 - padding) + read) % 512;
				((ExpectSession)this).WaitTimeout(0);
			}
			((ReadStream)source).Close();
			// A total that is an exact multiple of 512 leaves padding at 512, which means no
			// padding is needed. An empty file never enters the loop and keeps 0.
			if (padding == 512)
			{
				padding = 0;
			}
			byte[] zeros = new byte[padding];
			for (int i = 0; i < padding; i++)
			{
				zeros[i] = 0;
			}
			if (output != null)
			{
				output.Write(zeros);
			}
			if (!IsCancelled && !streamMode && Streaming)
			{
				ReportProgress(zeros, padding, ((ArchiveCompressor)this).ArchivePath, BytesProcessed);
			}
			NotifyStage(index);
		}

		/// <summary>
		/// Builds the inner file name stored by GzipWriter. An empty path gives "temp.tar". When
		/// CompareStrings matches ".tar.gz", the last three characters are dropped; when it matches
		/// ".tgz", the last four are replaced by ".tar"; otherwise ".temp.tar" is appended.
		/// </summary>
		private string GetTempTarName(string archiveName)
		{
			if (EncodingGuard.CompareStrings<string, string>(archiveName, "", 526, 'ȇ'))
			{
				return "temp.tar";
			}
			archiveName = GetFileNameOnly(archiveName);
			if (EncodingGuard.CompareStrings<string, string>(archiveName, ".tar.gz", 289, 'ī'))
			{
				return PemEncoding.SubstringRange(archiveName, 0, Bzip2Decoder.GetTextLength<string>(archiveName, 423, 500) - 3);
			}
			if (EncodingGuard.CompareStrings<string, string>(archiveName, ".tgz", 918, 'Μ'))
			{
				return PemEncoding.SubstringRange(archiveName, 0, Bzip2Decoder.GetTextLength<string>(archiveName, 426, 505) - 4) + ".tar";
			}
			return archiveName + ".temp.tar";
		}

		/// <summary>
		/// Writes the whole archive, with State 2 while it runs and 0 afterwards. A false result
		/// from RunOperation returns early, and the finally block still resets State.
		/// </summary>
		public override void Save()
		{
			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				this.ThrowError(125, "Component is busy.");
			}
			object output = null;
			try
			{
				try
				{
					if (!RunOperation())
					{
						return;
					}
					State = 2;
					object target;
					// Output is preferred, then a ConstantTableC over ArchivePath. With neither,
					// target is null and entries only produce progress reports.
					if (Output != null)
					{
						target = Output;
					}
					else if (!EncodingGuard.CompareStrings<string, string>(((ArchiveCompressor)this).ArchivePath, "", 44, '%'))
					{
						target = new ConstantTableC(((ArchiveCompressor)this).ArchivePath);
					}
					else
					{
						target = null;
					}
					// The second argument to ApplyEndMark and FlushPending is true when the
					// archive file is opened here, and otherwise follows CloseStreamAfterCompress.
					if (IsCancelled)
					{
						output = new GzipWriter((ReadStream)target, GetTempTarName(((ArchiveCompressor)this).ArchivePath), Streaming ? this : null);
						((GzipWriter)output).SetComment(GetTempTarName(((ArchiveCompressor)this).ArchivePath));
						((GzipWriter)output).ApplyEndMark(Output != null ? CloseStreamAfterCompress : true);
					}
					else if (streamMode)
					{
						output = new AesEncryptStream((ReadStream)target, BlockSize, Streaming ? this : null);
						((AesEncryptStream)output).FlushPending(Output != null ? CloseStreamAfterCompress : true);
					}
					else
					{
						output = (ReadStream)target;
					}
					for (int i = 0; i < this.Entries.CountItems(); i++)
					{
						if (this.Selected[i] && !Aborted)
						{
							WriteTarEntry(i, output as ReadStream);
						}
					}
					// Mode zero bytes end the archive; a value of 0 or less writes no trailer.
					if (Mode > 0)
					{
						byte[] trailer = new byte[Mode];
						for (int i = 0; i < Mode; i++)
						{
							trailer[i] = 0;
						}
						if (output as ReadStream != null)
						{
							((ReadStream)output).Write(trailer, 0, Mode);
						}
						if (!IsCancelled && !streamMode && Streaming)
						{
							ReportProgress(trailer, Mode, ((ArchiveCompressor)this).GetArchivePath(), BytesProcessed);
						}
					}
					// The stream is closed when it is a wrapper, when it was opened here, or when
					// CloseStreamAfterCompress asks for it. The same rule is used on the error
					// path, where close errors are ignored so the original exception is the one
					// rethrown.
					if ((IsCancelled || streamMode || Output == null || CloseStreamAfterCompress) && (ReadStream)output != null)
					{
						((ReadStream)output).Close();
					}
				}
				catch (Exception ex)
				{
					try
					{
						if ((IsCancelled || streamMode || Output == null || CloseStreamAfterCompress) && output as ReadStream != null)
						{
							((ReadStream)output).Close();
						}
					}
					catch (Exception)
					{
					}
					RethrowError(ex);
				}
			}
			finally
			{
				State = 0;
			}
			// After an abort, the partly written archive file is deleted, ignoring any failure,
			// and the component is Reset.
			if (Aborted)
			{
				try
				{
					new FileEntry(((ArchiveCompressor)this).ArchivePath).TryRemove();
				}
				catch (Exception)
				{
				}
				Reset();
			}
		}

		/// <summary>
		/// Forwards the position and percent to Callback with an empty name, then gives WaitTimeout
		/// a turn. A ZipException from WaitTimeout is stored in pendingError instead of thrown;
		/// SeekTo does the same.
		/// </summary>
		public void SeekPosition(long position, int percent)
		{
			if (((ArchiveCompressor)this).Callback != null)
			{
				((ArchiveCompressor)this).Callback.WriteRecord(null, "", position, percent);
			}
			try
			{
				((ExpectSession)this).WaitTimeout(0);
			}
			catch (ZipException ex)
			{
				pendingError = ex;
			}
		}

		public void SeekTo(long position, int percent)
		{
			if (((ArchiveCompressor)this).Callback != null)
			{
				((ArchiveCompressor)this).Callback.WriteRecord(null, "", position, percent);
			}
			try
			{
				((ExpectSession)this).WaitTimeout(0);
			}
			catch (ZipException ex)
			{
				pendingError = ex;
			}
		}

		/// <summary>
		/// Uses the directory from GetMasterThread when that is not empty and the default location
		/// otherwise. Each file is added to state.TempFiles so that Release deletes it.
		/// </summary>
		private FileEntry CreateTempFile(string prefix, string suffix)
		{
			FileEntry file = null;
			if (PemEncoding.IsNullOrEmpty(GetMasterThread()))
			{
				file = FileEntry.CreateDefault(prefix, suffix);
			}
			else
			{
				FileEntry directory = new FileEntry(GetMasterThread());
				file = FileEntry.CombineWith(prefix, suffix, directory);
			}
			ArchiveWrapper.AddToList<object, ArrayList>(this.state.TempFiles, file, '˦', '˴');
			return file;
		}

		protected internal override void ResetEntries()
		{
			ArchiveWrapper.AddToList<object, ArrayList>(this.Entries, new FileItem(), 'Ϟ', 'ό');
		}

		/// <summary>
		/// Unpacks the source, either InputStream or the archive file, into a new temp file through
		/// ZipArchiveWorker when IsCancelled is set, or through ZipSaveOperation when streamMode is
		/// set. The helper is stored in its field only while it runs, so Abort can reach it; a
		/// pendingError raised during the run is thrown at the end.
		/// </summary>
		private void ExtractToTemp()
		{
			FileEntry temp = CreateTempFile("tmp", ".tmp");
			tempFile = temp.GetFullName();
			pendingError = null;
			object source = InputStream;
			if ((ReadStream)source == null)
			{
				source = new FileStreamOpener(((ArchiveCompressor)this).ArchivePath);
			}
			if (IsCancelled)
			{
				BufferSink sink = new BufferSink(this);
				tarWriter = new ZipArchiveWorker(sink, this);
				tarWriter.SetInputStream(source as ReadStream);
				tarWriter.PrepareFiles();
				tarWriter.SetFileName(tempFile);
				tarWriter.CreateArchive();
				tarWriter.ResetArchive("");
				tarWriter = null;
			}
			else if (streamMode)
			{
				ArchiveSink sink = new ArchiveSink(this);
				secondaryWriter = new ZipSaveOperation(sink, this);
				secondaryWriter.SetSource((ReadStream)source);
				secondaryWriter.EnsureOpen();
				secondaryWriter.SetArchiveName(tempFile);
				secondaryWriter.OpenArchive();
				secondaryWriter.SetArchivePath("");
				secondaryWriter = null;
			}
			if (pendingError != null)
			{
				throw pendingError;
			}
		}

		/// <summary>
		/// Aborts this operation, then any helper writer that ExtractToTemp is running at the time.
		/// </summary>
		public override void Abort()
		{
			base.Abort();
			if (tarWriter != null)
			{
				tarWriter.Abort();
			}
			if (secondaryWriter != null)
			{
				secondaryWriter.Abort();
			}
		}

		/// <summary>
		/// Picks the stream to read from (the temp file, InputStream or the archive file), scans
		/// the headers and then rebuilds Entries. An empty stream skips the scan and leaves Entries
		/// empty.
		/// </summary>
		private void ReadHeaders()
		{
			long offset = 0L;
			string longName = null;
			if (IsCancelled || streamMode)
			{
				ExtractToTemp();
				if (Aborted)
				{
					return;
				}
				this.ArchiveStream = new ArchiveStream(tempFile, "r");
			}
			else if (InputStream != null)
			{
				this.ArchiveStream = new ArchiveStream((ReadStream)InputStream);
			}
			else
			{
				this.ArchiveStream = new ArchiveStream(((ArchiveCompressor)this).ArchivePath, "r");
			}
			Headers = new ObjectList();
			if (this.ArchiveStream.GetLength() == 0L)
			{
				offset = -1L;
			}
			while (offset != -1L)
			{
				TarHeader header = null;
				// A ZipException goes to ConfirmOrThrow along with the number of headers read so
				// far; if that returns, header stays null.
				try
				{
					header = ReadHeader(offset);
				}
				catch (ZipException ex)
				{
					ConfirmOrThrow(ex.FormattedMessage(), ex.ErrorCode(), Headers.GetCount(), "");
				}
				// A null header gets one more try at the next block. A second empty or failed
				// block stops the scan, which matches the two zero blocks that end a tar archive.
				if (header == null && (offset = NextHeaderOffset(offset, 0L)) != -1L)
				{
					try
					{
						header = ReadHeader(offset);
					}
					catch (ZipException ex)
					{
						ConfirmOrThrow(ex.FormattedMessage(), ex.ErrorCode(), Headers.GetCount(), "");
					}
				}
				if (header == null)
				{
					break;
				}
				// A long-name entry is not added itself: its name replaces the name of the next
				// real header and is then cleared.
				if (header.IsLongName)
				{
					longName = header.Name;
				}
				else
				{
					if (!PemEncoding.IsNullOrEmpty(longName))
					{
						header.Name = longName;
						longName = null;
					}
					ArchiveWrapper.AddToList<object, ArrayList>(Headers, header, 'ȱ', 'ȣ');
				}
				offset = NextHeaderOffset(offset, header.Size);
			}
			// Entries is cleared and refilled in Headers order, so ExtractEntry can use the same
			// index in both lists.
			AesEncryptStream.ClearList<ArrayList>(this.Entries, '8', 127);
			for (int i = 0; i < Headers.GetCount(); i++)
			{
				TarHeader header = (TarHeader)Headers.GetAt(i);
				ArchiveWrapper.AddToList<object, ArrayList>(this.Entries, new FileItem(), 'ɕ', 'ɇ');
				FileItem item = (FileItem)this.Entries.ItemAt(i);
				// Header times are in seconds and are multiplied by 1000 here; the directory flag
				// comes from a trailing separator in the name, not from the type byte.
				item.SetModifiedTime(DateTimeConverter.FromUnixMilliseconds(header.ModifiedTime * 1000L));
				item.SetName(StripDrive(header.Name));
				item.SetDirectory(endsWithSeparator(header.Name));
				item.SetSize(header.Size);
				item.SetCompressedSize(item.GetSize());
				item.SetFlags(0);
				item.SetMode(header.Mode);
				item.SetSymLink(header.SymLinkName);
				item.SetHardLink(header.HardLinkName);
			}
		}

		/// <summary>
		/// True when the field starts with 0x80 followed by three zero bytes, the same marker
		/// FormatBinary writes.
		/// </summary>
		private bool IsBinaryNumber(long offset)
		{
			this.ArchiveStream.Seek(offset);
			return (byte)this.ArchiveStream.ReadByte() == 128 && (byte)this.ArchiveStream.ReadByte() == 0 && (byte)this.ArchiveStream.ReadByte() == 0 && (byte)this.ArchiveStream.ReadByte() == 0;
		}

		/// <summary>
		/// Reads 8 bytes as a big-endian value; callers point it 4 bytes into the field, past the
		/// marker.
		/// </summary>
		private long ReadBinaryNumber(long offset)
		{
			this.ArchiveStream.Seek(offset);
			long value = 0L;
			for (int i = 0; i < 8; i++)
			{
				value <<= 8;
				value |= this.ArchiveStream.ReadByte();
			}
			return value;
		}

		/// <summary>
		/// Parses the header at offset; the entry data starts 512 bytes later. An empty name marks
		/// an end block, and the method then returns null.
		/// </summary>
		private TarHeader ReadHeader(long offset)
		{
			this.ArchiveStream.Seek(offset);
			TarHeader header = new TarHeader();
			header.DataOffset = offset + 512L;
			header.Name = ReadNullTerminatedString();
			if (EncodingGuard.CompareStrings<string, string>(header.Name, "", 1017, 'ϰ'))
			{
				return null;
			}
			if (IsBinaryNumber(offset + 124L))
			{
				header.Size = ReadBinaryNumber(offset + 124L + 4L);
			}
			else
			{
				header.Size = ReadOctal(offset + 124L, 12);
			}
			if (IsBinaryNumber(offset + 136L))
			{
				header.ModifiedTime = ReadBinaryNumber(offset + 136L + 4L);
			}
			else
			{
				header.ModifiedTime = ReadOctal(offset + 136L, 12);
			}
			// The checksum is stored in the header as read.
			header.Checksum = ReadOctal(offset + 148L, 8);
			this.ArchiveStream.Seek(offset + 156L);
			byte type = this.ArchiveStream.ReadByteStrict();
			// For link types the link name is read from 157 up to a NUL, and the mode field is
			// left unread.
			if (type == 50)
			{
				BufferWriter buffer = new BufferWriter();
				while ((type = this.ArchiveStream.ReadByteStrict()) > 0)
				{
					buffer.AppendInt32(type);
				}
				header.SymLinkName = PemEncoding.DecodeDefault(buffer.ToArray());
			}
			else if (type == 49)
			{
				BufferWriter buffer = new BufferWriter();
				while ((type = this.ArchiveStream.ReadByteStrict()) > 0)
				{
					buffer.AppendInt32(type);
				}
				header.HardLinkName = PemEncoding.DecodeDefault(buffer.ToArray());
			}
			else
			{
				header.IsDirectory = type == 53;
				header.IsLongName = type == 76;
				this.ArchiveStream.Seek(offset + 100L);
				// Fewer than 8 mode bytes means the header is cut short, which raises error 103.
				if (this.ArchiveStream.Read(header.Mode, 0, 8) < 8)
				{
					throw new ZipException(103, "Unable to read Tar headers.");
				}
				if (type == 76)
				{
					this.ArchiveStream.Seek(header.DataOffset);
					// The long name is the data block without its final NUL byte: a size of 120
					// reads 119 bytes.
					byte[] name = new byte[(int)header.Size - 1];
					int count = this.ArchiveStream.ReadBuffer(name);
					if (count > 0)
					{
						header.Name = PemEncoding.DecodeDefault(name);
					}
				}
			}
			return header;
		}

		/// <summary>
		/// Checks that there is a source, closes out any stream left open, then reads the headers
		/// with State 1. On IOException, Entries is cleared before the error is rethrown.
		/// </summary>
		public override void Open()
		{
			Aborted = false;
			if (((ArchiveCompressor)this).EnsureMasterThread())
			{
				this.ThrowError(125, "Component is busy.");
			}
			if (InputStream == null && EncodingGuard.CompareStrings<string, string>(((ArchiveCompressor)this).ArchivePath, "", 263, 'Ď'))
			{
				this.ThrowError(119, "A valid archive filename must be specified.");
			}
			if (InputStream == null && !new FileEntry(((ArchiveCompressor)this).ArchivePath).Exists())
			{
				this.ThrowError(119, "Archive does not exist. Please specify a valid archive filename.");
			}
			try
			{
				if (this.ArchiveStream != null)
				{
					FinishInput();
				}
				State = 1;
				Aborted = false;
				ReadHeaders();
				FinishInput();
			}
			catch (IOException ex)
			{
				AesEncryptStream.ClearList<ArrayList>(this.Entries, 'â', 165);
				FinishOperation();
				RethrowError(ex);
			}
		}

		/// <summary>
		/// For each known option, GetFlag returning true yields the current value as a string;
		/// otherwise the parsed value is applied and "" is returned. Unknown options go to the base
		/// class.
		/// </summary>
		protected internal override string GetConfigValue(ConfigEntry option)
		{
			object result;
			if (option.Matches("setfilepermissions"))
			{
				if (option.GetFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", ArePermissionsEnabled(), 354, 316);
				}
				else
				{
					this.SetPermissionsEnabled(option.ParseBool());
					result = "";
				}
			}
			else if (option.Matches("writetoprogressevent"))
			{
				if (option.GetFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", ((ArchiveCompressor)this).IsStreaming(), 944, 1006);
				}
				else
				{
					this.BoolToString(option.ParseBool());
					result = "";
				}
			}
			else if (option.Matches("extranullbytes"))
			{
				if (option.GetFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", Mode, 197, 155);
				}
				else
				{
					// Sets the number of trailer zero bytes Save writes; Save skips the trailer
					// when this is 0 or less.
					Mode = option.ParseInt();
					result = "";
				}
			}
			else if (option.Matches("UseBzip2Compression"))
			{
				if (option.GetFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", IsStreamMode(), 810, 884);
				}
				else
				{
					SetStreamMode(option.ParseBool());
					result = "";
				}
			}
			else if (option.Matches("BlockSize"))
			{
				if (option.GetFlag())
				{
					result = TripleTeaEncryptor.ConcatPair<object, object>("", PopMasterThread(), 44, 114);
				}
				else
				{
					this.SetBlockSize(option.ParseInt());
					result = "";
				}
			}
			else if (option.Matches("TempPath"))
			{
				if (option.GetFlag())
				{
					result = PathHelper.Concat<string, string>("", GetMasterThread(), 913, 1014);
				}
				else
				{
					SetTempPath(option.GetValueText());
					result = "";
				}
			}
			else
			{
				result = base.GetConfigValue(option);
			}
			return result as string;
		}

		/// <summary>
		/// True when any segment split on '/' or '\' is exactly "..": "a/../b" is true, "a..b" is
		/// false, and null or empty is false.
		/// </summary>
		private static bool LeavesBaseDirectory(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			foreach (string part in path.Split('/', '\\'))
			{
				if (part == "..")
				{
					return true;
				}
			}
			return false;
		}

		private void ApplyPermissions(int index)
		{
			throw new ZipException(131, "Tar permissions are not supported in .NET.");
		}

		/// <summary>
		/// Extracts one entry by index, using Headers and Entries in step. Paths containing ".." go
		/// to ConfirmOrThrow with error 113 and are skipped. Symlinks and hard links go to
		/// ConfirmOrThrow with errors 134 and 135 instead of being written.
		/// </summary>
		protected internal override void ExtractEntry(int index)
		{
			TarHeader header = (TarHeader)Headers.GetValueAt(index);
			if (LeavesBaseDirectory(((FileItem)this.Entries.ItemAt(index)).GetPath()))
			{
				ConfirmOrThrow("The path of the current entry points outside the extraction directory. This error may be ignored within the Error event to extract the other files in the archive.", 113, index, header.Name);
				return;
			}
			if (header.IsDirectory)
			{
				string path = PathHelper.Concat<string, string>(this.ExtractPath, ((FileItem)this.Entries.ItemAt(index)).GetPath(), 623, 520);
				FileEntry directory = new FileEntry(path);
				directory.TryCreateDirectory();
				if (!directory.IsDirectory())
				{
					this.ThrowError(113, "Failed to create necessary directories.");
				}
			}
			else if (Bzip2Decoder.GetTextLength<string>(header.SymLinkName, 593, 514) > 0)
			{
				ConfirmOrThrow("The current file is a symlink, and extracting symlinked files is not supported. This error may be ignored within the Error event to extract the other files in the archive.", 134, index, header.Name);
			}
			else if (Bzip2Decoder.GetTextLength<string>(header.HardLinkName, 90, 9) > 0)
			{
				ConfirmOrThrow("The current file is a hardlink, and extracting hardlinked files is not supported. This error may be ignored within the Error event to extract the other files in the archive.", 135, index, header.Name);
			}
			else
			{
				// The entry's bytes are read through a window over ArchiveStream that starts at
				// DataOffset and is Size bytes long; the header time is converted from seconds to
				// milliseconds.
				object data = new BoundedSubStream(this.ArchiveStream, header.DataOffset, header.Size);
				FileItem item = (FileItem)this.Entries.ItemAt(index);
				WriteEntry(item.GetPath(), item.GetName(), data as ReadStream, header.ModifiedTime * 1000L, index);
			}
			if (permissionsEnabled)
			{
				ApplyPermissions(index);
			}
		}

		/// <summary>
		/// Closes out the input stream and drops Headers, so ExtractEntry cannot be used until the
		/// headers are read again.
		/// </summary>
		protected internal override void Process()
		{
			if (this.ArchiveStream != null)
			{
				FinishInput();
			}
			Headers = null;
		}

		/// <summary>
		/// Returns ProgressText, which CreateTempFile uses as the temp directory and the "TempPath"
		/// option reads.
		/// </summary>
		public string GetMasterThread()
		{
			return ProgressText;
		}

		public void SetTempPath(string path)
		{
			ProgressText = path;
		}
	}
}
