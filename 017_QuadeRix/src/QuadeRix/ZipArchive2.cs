/*
 * Reads a ZIP archive from a file, byte array or stream. It finds the end record near the tail and
 * follows it to the central directory, using the Zip64 records when a count or offset is at its
 * 32-bit marker, and builds one ArchiveEntry per header. OpenEntryStream checks an entry's local
 * header against that directory data and wraps the entry's bytes in decryption and decompression
 * streams. RemoveEntries and UpdateEntries rewrite a file-backed archive into a temporary file in
 * two passes, first the entry data and then a matching central directory and end records. The
 * temporary file then replaces the original, which is parsed again. BeginUpdate, CancelUpdate,
 * Refresh and HasPendingChanges share readState to close the reader and to detect outside changes
 * through the file's modification time.
 */
using System;
using MelmeTro;

namespace QuadeRix {
	#region ZipArchive2
	//Zip Archive
	internal class ZipArchive2 {
		protected internal bool IsZip64 = false;
		/// <summary>
		/// Created when the first AES entry is found while reading the directory, then passed to
		/// every AES decryption stream.
		/// </summary>
		internal CryptoSessionKeys CryptoContext;
		internal DataInputReader ArchiveReader;
		/// <summary>
		/// Indexed by central directory position. Flush and Refresh set it to null, after which
		/// OpenEntryStream refuses to open entries.
		/// </summary>
		internal ArchiveEntry[] Entries;
		/// <summary>
		/// Holds the 32-bit value from the end record, or the 64-bit value once the Zip64 end
		/// record is read. The rewrite methods treat it as the end of the last entry's data.
		/// </summary>
		internal long CentralDirectoryOffset;
		internal string TextEncoding;
		internal string Comment = "";
		internal string FilePath;
		/// <summary>
		/// An empty array means no password, and OpenEntryStream then throws for encrypted entries.
		/// </summary>
		protected internal byte[] Password = new byte[0];
		public int EntryCount = -1;
		private IBaseWriter baseWriter;
		/// <summary>
		/// Scratch buffer for the extra-field helpers: getZip64Block searches it, and
		/// lookForZip64Block replaces it with its input minus the removed record.
		/// </summary>
		internal byte[] ExtraData = null;
		/// <summary>
		/// IsComplete holds the ignoreDiskCount flag, IsFinal marks a reader already closed by
		/// BeginUpdate, Offset holds a recorded modification time, and Data is the copy buffer of
		/// writeWithBuffering.
		/// </summary>
		private CredentialOperation.ReadState readState;

		public virtual void SetPassword(byte[] data) {
			Password = data;
		}

		public ZipArchive2(IBaseWriter baseWriter) {
			readState = new CredentialOperation.ReadState();
			IsZip64 = false;
			readState.IsComplete = false;
			CryptoContext = null;
			CentralDirectoryOffset = 0;
			TextEncoding = "";
			Comment = "";
			FilePath = "";
			Password = new byte[0];
			EntryCount = -1;
			ExtraData = null;
			readState.Offset = 0;
			readState.IsFinal = false;
			this.baseWriter = baseWriter;
		}

		public ZipArchive2(System.String path, System.String encoding, IBaseWriter baseWriter, bool ignoreDiskCount) : this(baseWriter) {
			// When true, ReadZip64EndRecord skips its total-disk check and its version-needed
			// limit.
			readState.IsComplete = ignoreDiskCount;
			TextEncoding = encoding;
			FilePath = path;
			FileWrapper fp = new FileWrapper(path);

			// archives beyond the 32-bit limit need Zip64 handling
			if (fp.Length > Zip32Limit) {
				IsZip64 = true;
			}

			ArchiveReader = new DataInputReader(fp, "r");
			// The reader is flushed before rethrowing, so a failed parse does not keep the file
			// open.
			try {
				ReadCentralDirectory();
			} catch (System.Exception e) {
				ArchiveReader.Flush();
				throw e;
			}
		}

		public ZipArchive2(byte[] b, System.String encoding, IBaseWriter baseWriter, bool ignoreDiskCount) : this(baseWriter) {
			readState.IsComplete = ignoreDiskCount;
			TextEncoding = encoding;
			FilePath = "";
			ArchiveReader = new DataInputReader(b);

			ReadCentralDirectory();
		}

		public ZipArchive2(StreamWrapper stream, System.String encoding, IBaseWriter baseWriter, bool ignoreDiskCount) : this(baseWriter)
		{
			readState.IsComplete = ignoreDiskCount;
			TextEncoding = encoding;
			FilePath = "";
			ArchiveReader = new DataInputReader(stream);

			ReadCentralDirectory();
		}

		/// <summary>
		/// Assembles bytes little-endian by walking from the highest byte down and shifting each
		/// one in. For example, bytes 0x34, 0x12 give 0x1234.
		/// </summary>
		private static long ParseLeShort(byte[] data, int position, int bytes) {
			if (position > data.Length - (bytes - 1))
				throw new System.IO.IOException("Internal out of bounds error in ParseLeShort.");

			long ret = 0;
			for (int i = bytes - 1; i >= 0; i--)
				ret = (ret << 8) | (long)(data[position + i] & 0xFF);

			return ret;
		}

		public static int ReadUInt16(byte[] data, int position) {
			int ret = (int)ParseLeShort(data, position, 2);
			return ret;
		}

		public static int ReadInt32(byte[] data, int position) {
			int ret = (int)ParseLeShort(data, position, 4);
			return ret;
		}

		public static long ReadInt64(byte[] data, int position) {
			long ret = ParseLeShort(data, position, 8);
			return ret;
		}

		internal int ReadByte() {
			int retVal = ArchiveReader.ReadValueByte() & 0xFF;
			return retVal;
		}

		internal int ReadUShort() {
			int retVal = ReadByte() + (ReadByte() << 8);
			return retVal;
		}

		/// <summary>
		/// The two halves are added as ints, so values above 0x7FFFFFFF wrap. Bytes FF FF FF FF
		/// give -1, which callers turn back into 4294967295 with &amp; 0xFFFFFFFFL.
		/// </summary>
		internal int ReadUInt() {
			int retVal = ReadUShort() + (ReadUShort() << 16);
			return retVal;
		}

		internal long ReadLongFromStream() {
			long retVal = (long)(ReadUInt() & 0xFFFFFFFFL) + ((long)(ReadUInt() & 0xFFFFFFFFL) << 32);
			return retVal;
		}

		/// <summary>
		/// Reads exactly length bytes and decodes them with either EncodingHelper's default or the
		/// TextEncoding charset, depending on the TextHelper2 check. convertToBytes makes the same
		/// choice when writing.
		/// </summary>
		internal System.String ReadString(int length) {
			byte[] buf = new byte[length];
			ArchiveReader.ReadInto(buf, 0, buf.Length);
			System.String result = TextHelper2.Contains2<string, string>(TextEncoding, "", 848, 871) ? EncodingHelper.DecodeBytesToText(buf) : EncodingHelper.DecodeWithCharset(buf, TextEncoding);
			return result;
		}

		/// <summary>
		/// The 20-byte locator sits just before the end record at endOffset. The loop decrements
		/// before seeking, so the first probe is at endOffset - 20 (980 for an end record at 1000)
		/// and each miss moves one byte back.
		/// </summary>
		internal void ReadZip64EndRecord(long endOffset) {
			long offset = endOffset - 20 + 1;

			// find the Zip64 End of Central Directory Locator
			do {
				offset--;
				// 65557 is the 22-byte end record plus the largest possible 65535-byte comment, so
				// the search stops once it is further than that from the end of the archive.
				if (offset < 0 || ArchiveReader.Length - offset > 65557)
					throw new ConnectionException(101, "The central directory was not found.");

				ArchiveReader.SeekTo(offset);
			} while (ReadUInt() != 117853008);

			if (ReadUInt() != 0)
				throw new ConnectionException(101, "Archives spanning multiple disks are not supported.");

			long zip64EOCDOffset = ReadLongFromStream();
			// When IsComplete is set, the short-circuit skips reading the total disk count; the
			// seek that follows makes this harmless.
			if (!readState.IsComplete && ReadUInt() != 1) { throw new ConnectionException(101, "Archives spanning multiple disks are not supported."); }

			ArchiveReader.SeekTo(zip64EOCDOffset);
			int signature = ReadUInt();
			if (signature != 101075792)
				throw new ConnectionException(101, "The Zip64 central directory was not found.");

			ReadLongFromStream(); // size of the Zip64 end of central directory record
			ReadUShort(); // version made by
			int extVersion = ReadUShort();
			if (!readState.IsComplete && extVersion > 45)
				throw new ConnectionException(101, "The archive was created using an unsupported version of Zip.");

			long disk = ReadLongFromStream();
			if (disk != 0)
				throw new ConnectionException(101, "Archives spanning multiple disks are not supported.");

			ReadLongFromStream(); // entries on this disk
			long totalEntries = ReadLongFromStream();
			// every central directory header takes at least 46 bytes of the archive
			if (totalEntries < 0 || totalEntries > ArchiveReader.Length / 46)
				throw new ConnectionException(101, "Invalid number of entries in the Zip64 central directory.");
			// For example, a 4600-byte archive allows at most 100 entries.
			EntryCount = (int)(totalEntries);
			ReadLongFromStream(); // Size of Central Directory.
			CentralDirectoryOffset = ReadLongFromStream(); // Offset of Start of Directory.
		}

		private byte[] getZip64Block() {
			return lookForZip64Block(ExtraData, 1, true);
		}

		/// <summary>
		/// Walks extra-field records, each a 2-byte type, a 2-byte length and that many bytes, and
		/// returns the payload of the first record of the given type. It returns an empty array
		/// when data is empty or no record matches. With delete set, ExtraData becomes data without
		/// that whole record. For example, a type-1 record with 16 payload bytes followed by a
		/// 15-byte record returns the 16 bytes and leaves the 15-byte record in ExtraData.
		/// </summary>
		private byte[] lookForZip64Block(byte[] data, int type, bool delete) {
			byte[] retVal;

			if (data.Length == 0)
				return new byte[0];
			if (data.Length < 4)
			{
				throw new ConnectionException(101, "Invalid format for extra data.");
			}

			int currentIndex = 0;
			while (true)
			{
				if (currentIndex == data.Length)
				{
					retVal = new byte[0];
					break;
				}

				if (data.Length < currentIndex + 4)
				{
					throw new ConnectionException(101, "Invalid format for extra data.");
				}

				int left = ReadUInt16(data, currentIndex);
				int zip64Length = ReadUInt16(data, currentIndex + 2);

				// A skipped record is not bounds-checked here. If its length jumps past the end,
				// the header check at the top of the next pass throws.
				if (left != type)
				{
					currentIndex += (4 + zip64Length);
					continue;
				}

				byte[] zip64 = new byte[zip64Length];

				if (currentIndex + 4 + zip64Length > data.Length)
				{
					throw new ConnectionException(101, "Unexpected end to extra data.");
				}

				Array.Copy(data, currentIndex + 4, zip64, 0, zip64.Length);
				if (!delete)
				{
					retVal = zip64;
					break;
				}

				ExtraData = new byte[data.Length - (zip64.Length + 4)];
				Array.Copy(data, 0, ExtraData, 0, currentIndex);
				Array.Copy(data, currentIndex + 4 + zip64.Length, ExtraData, currentIndex, ExtraData.Length - currentIndex);
				retVal = zip64;
				break;
			}

			return retVal;
		}

		/// <summary>
		/// Strips the Zip64 record from the entry's extra data and fills in only the values whose
		/// 32-bit field held 0xFFFFFFFF. It reads 8 bytes per value in the fixed order uncompressed
		/// size, compressed size, local header offset. For example, if only the compressed size
		/// overflowed, it is read from offset 0. SetSealed marks entries that had the record, which
		/// UpdateEntries counts as 20 extra local-header bytes.
		/// </summary>
		private void setZip64Block(ArchiveEntry entry) {
			byte[] data = entry.GetExtraData();

			ExtraData = data;
			byte[] zip64 = getZip64Block();

			entry.SetExtraData(ExtraData); // extra data without the Zip64 block

			if (zip64.Length > 0)
				entry.SetSealed(true);

			int offset = 0;
			if (entry.GetUncompressedSize() == 0xFFFFFFFFL) {
				entry.SetUncompressedSize(ReadInt64(zip64, offset));
				offset += 8;
			}
			if (entry.GetCompressedSize() == 0xFFFFFFFFL) {
				entry.SetCompressedSize(ReadInt64(zip64, offset));
				offset += 8;
			}
			if (entry.GetSize() == 0xFFFFFFFFL) {
				entry.SetSize(ReadInt64(zip64, offset));
				offset += 8;
			}
		}

		/// <summary>
		/// For local headers, whose Zip64 record must hold both sizes, uncompressed then
		/// compressed, 16 bytes in all. A longer record throws with the count of bytes consumed.
		/// </summary>
		private ArchiveEntry getZip64Entry(byte[] zip64) {
			ArchiveEntry entry = new ArchiveEntry("dummy");

			ExtraData = zip64;
			byte[] data = getZip64Block();

			int check = 0;
			entry.SetUncompressedSize(ReadInt64(data, check));
			check = check + 8;
			entry.SetCompressedSize(ReadInt64(data, check));
			check = check + 8;
			if (check != data.Length)
			{
				throw new ConnectionException(101, "Invalid Zip64 Local Extra Data Header. [" + check + "]");
			}

			return entry;
		}

		/// <summary>
		/// Each header is read at fixed offsets from its start and decoded into an ArchiveEntry.
		/// Its extra field is stripped of the Zip64 record and searched for encryption records.
		/// </summary>
		internal void ReadCentralDirectory() {
			// The end record is 22 bytes without a comment, so the first probe is at Length - 22
			// (78 in a 100-byte archive). SeekTo uses the value before the decrement.
			long endOffset = ArchiveReader.Length - 22;
			do {
				if (endOffset < 0 || ArchiveReader.Length - endOffset > 65557) {
					throw new ConnectionException(101, "The central directory was not found.");
				}

				ArchiveReader.SeekTo(endOffset--);
			} while (ReadUInt() != 101010256); // search for the central directory end

			long startOffset = ArchiveReader.GetPosition() - 4;
			int value = ReadUShort();
			if (value != 0)
			{
				throw new ConnectionException(101, "Archives spanning multiple disks are not supported.");
			}

			ArchiveReader.SeekTo(startOffset + 10);

			EntryCount = ReadUShort();

			ArchiveReader.SeekTo(startOffset + 16);

			CentralDirectoryOffset = ReadUInt() & 0xFFFFFFFFL;

			// Either marker makes ReadZip64EndRecord search back from this record and overwrite
			// EntryCount and CentralDirectoryOffset with 64-bit values.
			if (CentralDirectoryOffset == 0xFFFFFFFFL || EntryCount == 0xFFFF)
			{
				IsZip64 = true;
				ReadZip64EndRecord(startOffset);
			}

			ArchiveReader.SeekTo(startOffset + 20);

			int length = ReadUShort();
			if (length > 0)
				Comment = ReadString(length);

			ArchiveReader.SeekTo(CentralDirectoryOffset);
			long offsetDelta;

			Entries = new ArchiveEntry[EntryCount];
			for (int i = 0; i < EntryCount; i++) {
				// Headers must lie back to back, because each iteration starts where the previous
				// header's comment ended.
				offsetDelta = ArchiveReader.GetPosition();
				if (ReadUInt() != 33639248) { throw new ConnectionException(101, "Wrong central directory signature."); }

				ArchiveReader.SeekTo(offsetDelta + 6);
				int versionNeeded = ReadUShort();
				ArchiveReader.SeekTo(offsetDelta + 8);
				int gpBit = ReadUShort();
				// Bit 0 of the general-purpose flags marks encryption.
				bool crypted = (gpBit & 1) == 1;
				int compressionType = ReadUShort();
				int time = ReadUInt();
				int crc = ReadUInt();
				long csize = ReadUInt() & 0xFFFFFFFFL;
				long size = ReadUInt() & 0xFFFFFFFFL;
				int nameLength = ReadUShort();
				int xtraLength = ReadUShort();
				int commentLength = ReadUShort();

				ReadUShort(); // read the disk this was stored on

				ReadUShort(); // read the internal attributes

				int externalAttributes = ReadUInt();
				ArchiveReader.SeekTo(offsetDelta + 42); // jump to relative position, we should be here already...

				long lastParts = ReadUInt() & 0xFFFFFFFFL; // relative offset
				// A marker in any of these fields turns IsZip64 on for this entry, every later
				// entry and the rewrite methods.
				if (lastParts == 0xFFFFFFFFL || csize == 0xFFFFFFFFL || size == 0xFFFFFFFFL)
					IsZip64 = true;

				System.String name = ReadString(nameLength);

				ArchiveEntry entry = new ArchiveEntry(name);
				// Method 99 marks an AES entry and is not stored as the version. OpenEntryStream
				// picks its decompressor from GetVersion.
				if (compressionType != 99)
					entry.SetVersion(compressionType);
				else entry.SetAesEncrypted(true);
				entry.SetCrc(crc & 0xFFFFFFFFL);

				// Setters do not match header fields by name. The encryption bit goes to
				// SetModified, the flag word to SetDiskNumber, version needed to SetAttributes,
				// external attributes to SetFlags and the local header offset to SetSize. Other
				// methods read them back through the matching getters, for example GetSize as the
				// local header offset.
				entry.SetUncompressedSize(size);
				entry.SetCompressedSize(csize);
				entry.SetDosTime(time);
				entry.SetModified(crypted);
				entry.SetDiskNumber(gpBit);
				entry.SetAttributes(versionNeeded);
				entry.SetFlags(externalAttributes);
				entry.SetIndex(i);
				entry.SetSize(lastParts);

				if (xtraLength > 0)
				{
					byte[] extraBytes = new byte[xtraLength];
					ArchiveReader.ReadInto(extraBytes, 0, xtraLength);
					entry.SetExtraData(extraBytes);

					// Must follow SetExtraData, because setZip64Block works on the entry's current
					// extra data and stores it back without the Zip64 record.
					if (IsZip64)
						setZip64Block(entry);

					if ((gpBit & 64) != 0)
					{
						byte[] destBuf = lookForZip64Block(extraBytes, 23, false); // strong encryption header
						if (destBuf != null && destBuf.Length > 0)
						{
							entry.ParseHeaderFlags(destBuf);
						}
					}
					if (entry.IsAesEncrypted())
					{
						// With delete false, neither ExtraData nor the entry's stored extra data
						// changes.
						byte[] destBuf = lookForZip64Block(extraBytes, 39169, false);
						entry.ParseAesExtraData(destBuf);
						if (CryptoContext == null)
							CryptoContext = new CryptoSessionKeys();
					}
				}

				// handle comments
				if (commentLength > 0)
					entry.SetComment(ReadString(commentLength));

				Entries[i] = entry;
			}
		}

		public ArchiveEntry GetEntry(int position) {
			ArchiveEntry retVal = Entries[position];
			return retVal;
		}

		/// <summary>
		/// The writer decides whether a mismatch is fatal. signature is the default answer in a
		/// one-element array that OnFileStart may change, and e is thrown only if the value is
		/// false afterwards. Only the DOS time check passes true.
		/// </summary>
		protected internal void HandleHeaderMismatch(bool signature, ConnectionException e, int entry) {
			bool[] ret = new bool[] { signature };
			baseWriter.OnFileStart(e.Describe(), 0, entry, FilePath, ret);
			if (!ret[0])
				throw e;
		}

		/// <summary>
		/// Checks the local header at the offset stored through SetSize against the directory data.
		/// It returns where the entry's data starts, which is 30 bytes plus name plus extra field.
		/// For example, a header at 1000 with a 10-byte name and a 20-byte extra field gives 1060.
		/// </summary>
		private long getPositionAfterZipHeader(ArchiveEntry entry, int position) {
			long offset = entry.GetSize();
			ArchiveReader.SeekTo(offset);

			// check local file header...
			if (ReadUInt() != 0x04034b50) {
				HandleHeaderMismatch(false, new ConnectionException(101, "Wrong local header signature"), position);
			}

			ArchiveReader.SeekTo(offset + 6);
			int flag = ReadUShort();
			if (entry.IsModified() != ((flag & 1) == 1)) {
				HandleHeaderMismatch(false, new ConnectionException(101, "Encryption bit mismatch"), position);
			}

			if (entry.GetEffectiveVersion() != ReadUShort()) {
				HandleHeaderMismatch(false, new ConnectionException(101, "Compression method mismatch"), position);
			}

			long dosData = ReadUInt();
			// A zero DOS time in the local header is accepted without comparison.
			if (dosData != 0 && entry.GetDosTime() != dosData) {
				HandleHeaderMismatch(true, new ConnectionException(101, "Dos time mismatch"), position);
			}

			ArchiveReader.SeekTo(offset + 26);
			int nameLength = ReadUShort();
			int extraLength = ReadUShort();
			long localExtraOffset = offset + 30 + nameLength + extraLength;

			long localSize = 0, localCompSize = 0;

			// With flag bit 3, the ZIP format puts CRC and sizes after the data, so they are not
			// compared here.
			if ((flag & 8) == 8) {
				return localExtraOffset;
			}

			ArchiveReader.SeekTo(offset + 14);
			if (entry.GetCrc() != (ReadUInt() & 0xFFFFFFFFL)) {
				HandleHeaderMismatch(false, new ConnectionException(101, "CRC mismatch"), position);
			}

			long compressedLength = ReadUInt() & 0xFFFFFFFFL;
			long uncompressedLength = ReadUInt() & 0xFFFFFFFFL;
			if (compressedLength != 0xFFFFFFFFL) {
				localCompSize = compressedLength;
			}
			if (uncompressedLength != 0xFFFFFFFFL) {
				localSize = uncompressedLength;
			}
			// If either size is at its marker, both are taken from the local Zip64 record instead.
			if (compressedLength == 0xFFFFFFFFL || uncompressedLength == 0xFFFFFFFFL) {
				ArchiveReader.SeekTo(offset + 30 + nameLength);
				byte[] tmp = new byte[extraLength];
				for (int i = 0; i < extraLength; i++) {
					tmp[i] = ArchiveReader.ReadValueByte();
				}

				ArchiveEntry zip64 = getZip64Entry(tmp);
				localCompSize = zip64.GetCompressedSize();
				localSize = zip64.GetUncompressedSize();
			}
			if (localSize != entry.GetUncompressedSize()) {
				HandleHeaderMismatch(false, new ConnectionException(101, "Decompressed size mismatch in local header"), position);
			}
			if (localCompSize != entry.GetCompressedSize()) {
				HandleHeaderMismatch(false, new ConnectionException(101, "Ccompressed size mismatch in local header"), position);
			}
			return localExtraOffset;
		}

		/// <summary>
		/// Writes the low bytes of offset, low byte first. For example, 0x0102 with 2 bytes writes
		/// 02 01, and -1 with 4 bytes writes the FF FF FF FF marker.
		/// </summary>
		private void writeHeaderWithOffset(FileWriteStream op, long offset, int bytes) {
			for (int i = 0; i < bytes; i++)
			{
				op.Write((int)((byte)(offset >> (8 * i))));
			}
		}

		/// <summary>
		/// Copies length bytes from the reader's position in chunks of up to 2000 bytes. A length
		/// of -1 copies until a short read, i.e. to the end. For example, 4500 bytes go as 2000,
		/// 2000 and 500. Any short read ends the copy, and a stopped progress breaks out before the
		/// next chunk.
		/// </summary>
		private void writeWithBuffering(DataInputReader rif, FileWriteStream op, long length, ZipArchiver progress) {
			if (readState.Data == null)
				readState.Data = new byte[2000];

			long lengthToRead = length;
			int count;

			while (lengthToRead != 0) {
				if (progress != null) {
					if (progress.IsStopped()) {
						break;
					}
					progress.OnSocketTimeout(0);
				}

				int bytesToRead = (lengthToRead > 2000 || lengthToRead <= -1) ? 2000 : (int)(lengthToRead);
				count = rif.ReadInto(readState.Data, 0, bytesToRead);

				op.WriteBlock(readState.Data, 0, count);
				lengthToRead = (count == bytesToRead) ? lengthToRead - bytesToRead : 0;
			}
		}

		/// <summary>
		/// progress must not be null, since IsStopped and GetSigningCertificate are called on it
		/// directly. toDelete needs one element per entry. The reparse at the end renumbers Entries
		/// to match the new archive.
		/// </summary>
		public void RemoveEntries(bool[] toDelete, ZipArchiver progress) {
			if (!ArchiveReader.HasFile()) {
				throw new System.IO.IOException("Delete is not currently supported for in-memory archives.");
			}

			FileWrapper tmpFile = FileWrapper.CreateFromDefault("ipwz", "tmp");
			FileWriteStream out_Renamed = new FileWriteStream(tmpFile);

			ArchiveReader.SeekTo(0);

			long[] startPosition = new long[Entries.Length];
			long dataOriginalOffsetStart = 0;
			int toKeep = 0;

			// Spans run between consecutive local header offsets, so directory order must match
			// data order and the first entry must start at 0. For example, offsets 0, 100 and 350
			// with the directory at 400 give spans of 100, 250 and 50. Deleting the second leaves
			// offsets 0 and 100 and a new directory at 150.
			for (int i = 0; i < Entries.Length; i++) {
				long entryLength;
				if (i == Entries.Length - 1)
				{
					entryLength = CentralDirectoryOffset - Entries[i].GetSize();
				}
				else
				{
					entryLength = Entries[i + 1].GetSize() - Entries[i].GetSize();
				}
				if (!toDelete[i])
				{
					toKeep++;
					writeWithBuffering(ArchiveReader, out_Renamed, entryLength, progress);

					// A stop removes the temporary file and leaves the original archive untouched.
					if (progress.IsStopped())
					{
						out_Renamed.Flush();
						tmpFile.TryRemove();
						return;
					}

					startPosition[i] = dataOriginalOffsetStart;
					dataOriginalOffsetStart += entryLength;
				}
				else
				{
					long remainingDataToRead = entryLength;
					// SkipBytes takes an int, so large spans are skipped in chunks of
					// 1,000,000,000 bytes.
					int chunk = 1000000000;
					while (remainingDataToRead > chunk)
					{
						ArchiveReader.SkipBytes(chunk);
						remainingDataToRead -= chunk;
					}
					ArchiveReader.SkipBytes((int)remainingDataToRead);
				}
			}

			// The reader now stands at the old central directory, whose headers come in the same
			// order as Entries.
			int centralSize = 0;
			for (int i = 0; i < Entries.Length; i++)
			{
				long readOffset = ArchiveReader.GetPosition();
				ArchiveReader.SeekTo(readOffset + 28);
				int nameLength = ReadUShort();
				ArchiveReader.SeekTo(readOffset + 32);
				int commentLength = ReadUShort();
				ArchiveReader.SeekTo(readOffset + 30);
				int extraLength = ReadUShort();
				// Stored sizes: 0xFFFFFFFF marks a value kept in the Zip64 field.
				ArchiveReader.SeekTo(readOffset + 20);
				long storedCompressed = ReadUInt() & 0xFFFFFFFFL;
				long storedUncompressed = ReadUInt() & 0xFFFFFFFFL;
				ArchiveReader.SeekTo(readOffset);

				if (toDelete[i])
				{
					ArchiveReader.SkipBytes(46);
					ArchiveReader.SkipBytes(nameLength + commentLength + extraLength);
				}
				else
				{
					// The Zip64 record gets 8 bytes per value that overflows or was already
					// marked, plus a 4-byte record header. For example, only a large new offset
					// gives 8 + 4 = 12. Marked sizes stay marked in the copied header, so their
					// 64-bit values must be written again.
					int zip64Length = 0;
					if (Entries[i].GetCompressedSize() > ZipConstants.Zip32Limit || storedCompressed == 0xFFFFFFFFL)
						zip64Length += 8;
					if (Entries[i].GetUncompressedSize() > ZipConstants.Zip32Limit || storedUncompressed == 0xFFFFFFFFL)
						zip64Length += 8;
					if (startPosition[i] > ZipConstants.Zip32Limit)
						zip64Length += 8;
					if (zip64Length > 0)
						zip64Length += 4;

					// The 30 bytes run through the name length. The extra length is then replaced,
					// and the next 10 bytes cover comment length, disk, internal and external
					// attributes.
					writeWithBuffering(ArchiveReader, out_Renamed, 30, null);
					writeHeaderWithOffset(out_Renamed, zip64Length + Entries[i].GetExtraData().Length, 2);
					ArchiveReader.SkipBytes(2);
					writeWithBuffering(ArchiveReader, out_Renamed, 10, null);

					if (startPosition[i] > ZipConstants.Zip32Limit)
					{
						writeHeaderWithOffset(out_Renamed, -1, 4);
					}
					else
					{
						writeHeaderWithOffset(out_Renamed, startPosition[i], 4);
					}
					ArchiveReader.SkipBytes(4);
					writeWithBuffering(ArchiveReader, out_Renamed, nameLength, null);

					if (zip64Length > 0)
					{
						// Type 1 and the payload length, followed by the values in the order
						// setZip64Block reads them.
						writeHeaderWithOffset(out_Renamed, 1, 2);
						writeHeaderWithOffset(out_Renamed, zip64Length - 4, 2);
						if (Entries[i].GetUncompressedSize() > ZipConstants.Zip32Limit || storedUncompressed == 0xFFFFFFFFL)
						{
							writeHeaderWithOffset(out_Renamed, Entries[i].GetUncompressedSize(), 8);
						}

						if (Entries[i].GetCompressedSize() > ZipConstants.Zip32Limit || storedCompressed == 0xFFFFFFFFL)
						{
							writeHeaderWithOffset(out_Renamed, Entries[i].GetCompressedSize(), 8);
						}

						if (startPosition[i] > ZipConstants.Zip32Limit)
						{
							writeHeaderWithOffset(out_Renamed, startPosition[i], 8);
						}
					}

					// This extra data lost its Zip64 record when the directory was read, so the
					// record is not written twice.
					out_Renamed.Write(Entries[i].GetExtraData());

					ArchiveReader.SkipBytes(extraLength);

					writeWithBuffering(ArchiveReader, out_Renamed, commentLength, null);
					centralSize += 46 + nameLength + commentLength + Entries[i].GetExtraData().Length + zip64Length;
				}
			}

			// The old Zip64 end record follows the directory. Its first 24 bytes (signature,
			// record size, versions and disks) are kept, and the counts, directory size and offset
			// are replaced.
			if (IsZip64)
			{
				writeWithBuffering(ArchiveReader, out_Renamed, 24, null);
				writeHeaderWithOffset(out_Renamed, toKeep, 8);
				writeHeaderWithOffset(out_Renamed, toKeep, 8);
				writeHeaderWithOffset(out_Renamed, centralSize, 8);
				writeHeaderWithOffset(out_Renamed, dataOriginalOffsetStart, 8);
				ArchiveReader.SkipBytes(32); // skip the old counts and offsets

				// write Zip64 End Of Central Directory Locator
				writeWithBuffering(ArchiveReader, out_Renamed, 8, null);

				// The locator now points to the new Zip64 end record, which directly follows the
				// new directory.
				writeHeaderWithOffset(out_Renamed, dataOriginalOffsetStart + centralSize, 8);
				ArchiveReader.SkipBytes(8); // skip old

				writeWithBuffering(ArchiveReader, out_Renamed, 4, null);
			}
			writeWithBuffering(ArchiveReader, out_Renamed, 8, null);

			int short2WriteFinal = toKeep;

			// Counts above 65534 are written as 65535; for example, 70000 entries write 65535.
			if (short2WriteFinal > 65534)
			{
				short2WriteFinal = 65535;
			}
			for (int i = 0; i < 2; i++) // write the entries count
			{
				writeHeaderWithOffset(out_Renamed, short2WriteFinal, 2);
			}

			writeHeaderWithOffset(out_Renamed, centralSize, 4);
			if (IsZip64)
			{
				writeHeaderWithOffset(out_Renamed, -1, 4);
			}
			else
			{
				writeHeaderWithOffset(out_Renamed, dataOriginalOffsetStart, 4);
			}

			// Skips the old counts, size and offset, then copies the comment length and comment to
			// the end.
			ArchiveReader.SkipBytes(12);
			writeWithBuffering(ArchiveReader, out_Renamed, -1, null); // copy the archive comment

			out_Renamed.Flush(); // close our zip

			ArchiveReader.Flush(); // close out the reader before we try to delete it

			// When this flag is true, moveFile copies over the original; otherwise the original
			// must be removed first.
			bool overwrite = progress.GetSigningCertificate();
			FileWrapper toFile = new FileWrapper(FilePath);

			// remove the original before moving the new archive in place
			bool removed = overwrite ? true : toFile.TryRemove();
			if (!removed)
			{
				throw new System.IO.IOException("Unable to overwrite file " + FilePath + ".");
			}

			moveFile(tmpFile, toFile, overwrite);

			// The reparse replaces Entries, EntryCount and CentralDirectoryOffset with the new
			// archive's values.
			ArchiveReader = new DataInputReader(toFile, "r");
			ReadCentralDirectory();
		}

		/// <summary>
		/// Like RemoveEntries, but flagged entries are written again from the matching item instead
		/// of being dropped, and the central directory is built from the entry objects. The old
		/// directory is still read in step to skip past each old header.
		/// </summary>
		public void UpdateEntries(bool[] toUpdate, ElementList items, ZipArchiver progress) {
			if (!ArchiveReader.HasFile()) {
				throw new System.IO.IOException("Delete is not currently supported for in-memory archives.");
			}

			FileWrapper tmpFile = FileWrapper.CreateFromDefault("ipwz", "tmp");
			FileWriteStream out_Renamed = new FileWriteStream(tmpFile);

			ArchiveReader.SeekTo(0);

			long[] startPosition = new long[Entries.Length];
			long dataOriginalOffsetStart = 0;
			int toKeep = 0;

			for (int i = 0; i < Entries.Length; i++) {
				long entryLength;
				if (i == Entries.Length - 1)
				{
					entryLength = CentralDirectoryOffset - Entries[i].GetSize();
				}
				else
				{
					entryLength = Entries[i + 1].GetSize() - Entries[i].GetSize();
				}

				if (!toUpdate[i])
				{
					toKeep++;
					writeWithBuffering(ArchiveReader, out_Renamed, entryLength, progress);

					if (progress.IsStopped())
					{
						out_Renamed.Flush();
						tmpFile.TryRemove();
						return;
					}

					startPosition[i] = dataOriginalOffsetStart;
					dataOriginalOffsetStart += entryLength;
				}
				else
				{
					// Updated entries count as kept. Their old span is skipped, and new data is
					// written at the temporary stream's current position.
					toKeep++;
					long remainingDataToRead = entryLength;
					int chunk = 1000000000;
					while (remainingDataToRead > chunk)
					{
						ArchiveReader.SkipBytes(chunk);
						remainingDataToRead -= chunk;
					}
					ArchiveReader.SkipBytes((int)remainingDataToRead);

					ZipWriterAdapter writer = new ZipWriterAdapter(out_Renamed, progress.CreateCompressor(), TextEncoding);
					writer.SetDirectWrite(false);
					if (progress.TotalSize > ZipConstants.Zip64Threshold)
						writer.SetZip64(true);
					if (progress.items.GetCount() >= 65534)
						writer.SetZip64(true);

					// items is cast to TarHeader by entry index, so it must line up with Entries.
					// The new CRC is handed back through SetOffset.
					TarHeader item = (TarHeader)items.GetItem(i);
					ArchiveEntry zre = progress.WriteEntryData(item.GetFileName(), item.GetPath(), item.GetLookupText(), item.GetUserName(), item.GetContentStream(), UnixTime.ToUnixMillis(item.GetSize()), writer, item.GetGroupId(), item.GetLinkName(), item.IsDirectory(), item.GetOsMajorVersion(), item.GetRawHeader());
					((TarHeader)progress.items.GetItem(i)).SetOffset(zre.GetCrc());

					if (!progress.HasFailed)
					{
						Entries[i] = zre;
						startPosition[i] = dataOriginalOffsetStart;
						dataOriginalOffsetStart += zre.GetCompressedSize();
						// The running offset grows by the written entry: compressed data, a
						// 30-byte local header with name and extra field, 20 bytes more when
						// sealed, plus GetSize and GetPadding.
						dataOriginalOffsetStart += 30 + convertToBytes(Entries[i].GetFileName()).Length + Entries[i].GetExtraData().Length + (Entries[i].IsSealed() ? 20 : 0);
						dataOriginalOffsetStart += zre.GetSize();
						dataOriginalOffsetStart += zre.GetPadding();
					}
				}
			}

			int centralSize = 0;
			for (int i = 0; i < Entries.Length; i++)
			{
				ArchiveEntry centralEntry = Entries[i];

				int zip64Length = 0;
				int compression = centralEntry.GetEffectiveVersion();

				// Order: signature, the SetAttributes value as both version fields, the calcrc
				// flag word, method, DOS time and CRC.
				WriteInt32(33639248, out_Renamed);
				WriteUInt16(centralEntry.GetAttributes(), out_Renamed);
				WriteUInt16(centralEntry.GetAttributes(), out_Renamed);
				WriteUInt16(calcrc(centralEntry), out_Renamed);
				WriteUInt16((int)(short)compression, out_Renamed);
				WriteInt32(centralEntry.GetDosTime(), out_Renamed);
				WriteInt32((int)centralEntry.GetCrc(), out_Renamed);

				// Sizes above Zip32Limit become the marker and reserve 8 Zip64 bytes each. Unlike
				// RemoveEntries, a marker set on a smaller value is not kept.
				long writableValue = centralEntry.GetCompressedSize();
				if (writableValue > ZipConstants.Zip32Limit)
				{
					WriteInt32(-1, out_Renamed);
					zip64Length += 8;
				}
				else
				{
					WriteInt32((int)writableValue, out_Renamed);
				}

				writableValue = centralEntry.GetUncompressedSize();
				if (writableValue > ZipConstants.Zip32Limit)
				{
					WriteInt32(-1, out_Renamed);
					zip64Length += 8;
				}
				else
				{
					WriteInt32((int)(writableValue), out_Renamed);
				}

				if (startPosition[i] > ZipConstants.Zip32Limit)
				{
					zip64Length += 8;
				}

				if (zip64Length > 0)
					zip64Length += 4;

				byte[] nameByteArr = convertToBytes(centralEntry.GetFileName());
				WriteUInt16(nameByteArr.Length, out_Renamed);

				byte[] centralExtra = centralEntry.GetExtraData();
				WriteUInt16(centralExtra.Length + zip64Length, out_Renamed);

				byte[] commentBytes = convertToBytes(centralEntry.GetComment());
				WriteUInt16(commentBytes.Length, out_Renamed);
				// Disk number 0, then internal attributes of 1 when IsUtf8 is true, else 0.
				WriteUInt16(0, out_Renamed);
				WriteUInt16(centralEntry.IsUtf8() ? 1 : 0, out_Renamed);

				// A name the MatchesSuffix check matches against "/" must have bit 0x10 in the
				// value written as external attributes.
				if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(centralEntry.GetFileName(), "/", 426, 'Ʒ') && (centralEntry.GetFlags() & 0x10) == 0)
					throw new System.IO.IOException("Mismatch in directory attribute.");

				WriteInt32(centralEntry.GetFlags(), out_Renamed);

				if (startPosition[i] > ZipConstants.Zip32Limit)
				{
					WriteInt32(-1, out_Renamed);
				}
				else
				{
					WriteInt32((int)startPosition[i], out_Renamed);
				}

				out_Renamed.WriteBlock(nameByteArr, 0, nameByteArr.Length);

				// Only the lengths are taken from the old header; the reader is moved past its
				// fixed part and name so the old extra field and comment can be skipped.
				long readOffset = ArchiveReader.GetPosition();
				ArchiveReader.SeekTo(readOffset + 28);
				int nameLength = ReadUShort();
				ArchiveReader.SeekTo(readOffset + 32);
				int commentLength = ReadUShort();
				ArchiveReader.SeekTo(readOffset + 30);
				int extraLength = ReadUShort();
				ArchiveReader.SeekTo(readOffset + 42);

				// Skipping the offset, name, extra field and comment leaves the reader on the next
				// old header, or on the end records after the last one, as the tail copying needs.
				ArchiveReader.SkipBytes(4);
				ArchiveReader.SkipBytes(nameLength);

				if (zip64Length > 0)
				{
					writeHeaderWithOffset(out_Renamed, 1, 2);
					writeHeaderWithOffset(out_Renamed, zip64Length - 4, 2);
					if (Entries[i].GetUncompressedSize() > ZipConstants.Zip32Limit)
					{
						writeHeaderWithOffset(out_Renamed, Entries[i].GetUncompressedSize(), 8);
					}

					if (Entries[i].GetCompressedSize() > ZipConstants.Zip32Limit)
					{
						writeHeaderWithOffset(out_Renamed, Entries[i].GetCompressedSize(), 8);
					}

					if (startPosition[i] > ZipConstants.Zip32Limit)
					{
						writeHeaderWithOffset(out_Renamed, startPosition[i], 8);
					}
				}

				out_Renamed.Write(Entries[i].GetExtraData());

				ArchiveReader.SkipBytes(extraLength);

				ArchiveReader.SkipBytes(commentLength);
				out_Renamed.WriteBlock(commentBytes, 0, commentBytes.Length);
				centralSize += 46 + nameByteArr.Length + commentBytes.Length + Entries[i].GetExtraData().Length + zip64Length;
			}

			if (IsZip64)
			{
				writeWithBuffering(ArchiveReader, out_Renamed, 24, null);
				writeHeaderWithOffset(out_Renamed, toKeep, 8);
				writeHeaderWithOffset(out_Renamed, toKeep, 8);
				writeHeaderWithOffset(out_Renamed, centralSize, 8);
				writeHeaderWithOffset(out_Renamed, dataOriginalOffsetStart, 8);
				ArchiveReader.SkipBytes(32); // skip the old counts and offsets

				// write Zip64 End Of Central Directory Locator
				writeWithBuffering(ArchiveReader, out_Renamed, 8, null);

				writeHeaderWithOffset(out_Renamed, dataOriginalOffsetStart + centralSize, 8);
				ArchiveReader.SkipBytes(8); // skip old

				writeWithBuffering(ArchiveReader, out_Renamed, 4, null);
			}
			writeWithBuffering(ArchiveReader, out_Renamed, 8, null);

			int short2WriteFinal = toKeep;

			if (short2WriteFinal > 65534)
			{
				short2WriteFinal = 65535;
			}
			for (int i = 0; i < 2; i++) // write the entries count
			{
				writeHeaderWithOffset(out_Renamed, short2WriteFinal, 2);
			}

			writeHeaderWithOffset(out_Renamed, centralSize, 4);
			if (IsZip64)
			{
				writeHeaderWithOffset(out_Renamed, -1, 4);
			}
			else
			{
				writeHeaderWithOffset(out_Renamed, dataOriginalOffsetStart, 4);
			}

			ArchiveReader.SkipBytes(12);
			writeWithBuffering(ArchiveReader, out_Renamed, -1, null); // copy the archive comment

			out_Renamed.Flush(); // close our zip

			ArchiveReader.Flush(); // close out the reader before we try to delete it

			FileWrapper toFile = new FileWrapper(FilePath);
			bool overwrite = progress.GetSigningCertificate();

			// remove the original before moving the new archive in place
			if (!overwrite && !toFile.TryRemove())
			{
				throw new System.IO.IOException("Unable to overwrite file " + FilePath + ".");
			}

			moveFile(tmpFile, toFile, overwrite);

			ArchiveReader = new DataInputReader(toFile, "r");
			ReadCentralDirectory();
		}

		/// <summary>
		/// With overWrite, copies the temporary file onto dest and then deletes it. Otherwise dest
		/// was already removed and TryCopyTo copies the temporary file into place.
		/// </summary>
		private void moveFile(FileWrapper src, FileWrapper dest, bool overWrite) {
			if (overWrite)
			{
				UserDataSettings.CopyFile<string, string>(src.GetPathOrFallback(), dest.GetPathOrFallback(), true, 876, '̙');
				XPathNode.DeleteFile<string>(src.GetPathOrFallback(), 153, 183);
			}
			else
			{
				src.TryCopyTo(dest); // move our tmp to destination
			}
		}

		/// <summary>
		/// Rebuilds the general-purpose flag word. It uses the GetDiskNumber value (the original
		/// flags for entries read from a directory) unless that is -1, in which case only bit 0 is
		/// set, and only for encrypted entries.
		/// </summary>
		private int calcrc(ArchiveEntry entry) {
			int rc;

			if (entry.GetDiskNumber() != -1)
			{
				rc = entry.GetDiskNumber();
			}
			else
			{
				rc = 0;
				if (entry.IsModified())
				{
					rc |= 1;
				}
			}

			return rc;
		}

		/// <summary>
		/// Little-endian; the wider writers emit their low half first, so WriteInt32(-1) writes FF
		/// FF FF FF.
		/// </summary>
		protected internal void WriteUInt16(int value, FileWriteStream op) {
			op.Write((int)((byte)value));
			op.Write((int)((byte)(value >> 8)));
		}

		protected internal void WriteInt32(int value, FileWriteStream op) {
			WriteUInt16(value, op);
			WriteUInt16((value >> 16), op);
		}

		protected internal void WriteInt64(long value, FileWriteStream op) {
			WriteInt32((int)(value), op);
			WriteInt32((int)(value >> 32), op);
		}

		/// <summary>
		/// An encoding failure raised as ConnectionException is reported as an IOException naming
		/// TextEncoding.
		/// </summary>
		private byte[] convertToBytes(System.String name) {
			try
			{
				if (TextHelper2.Contains2<string, string>(TextEncoding, "", 34, 21))
					return EncodingHelper.EncodeDefault(name);
				else
					return EncodingHelper.EncodeWithCharset(name, TextEncoding);
			}
			catch (ConnectionException)
			{
				throw new System.IO.IOException("Invalid encoding " + TextEncoding + ".");
			}
		}

		/// <summary>
		/// The segment covers GetCompressedSize bytes after the validated local header. It is
		/// wrapped in decryption when the encryption bit is set, then in a decompressor that also
		/// checks the CRC. Header mismatches can throw before any stream is built.
		/// </summary>
		public StreamWrapper OpenEntryStream(int entryPosition) {
			StreamWrapper zis;

			if (Entries == null)
				throw new ConnectionException(199, "Zip file has closed");

			ArchiveEntry entry = GetEntry(entryPosition);

			long positionAfterHeader = getPositionAfterZipHeader(entry, entryPosition);

			int type = entry.GetVersion();
			zis = new SegmentStream(ArchiveReader, positionAfterHeader, entry.GetCompressedSize());

			if (entry.IsModified()) {
				if (Password.Length == 0) {
					throw new ConnectionException(105, "A password is required, but was not supplied.");
				}

				if (entry.IsAesEncrypted()) {
					zis = new AesDecryptStream(zis, Password, entry.GetEncryptionStrength(), entry.GetCompressedSize(), CryptoContext);
				} else if (entry.IsLegacyEncrypted()) {
					zis = new DecryptStream(zis, Password, entry.GetCompressedSize());
				} else zis = new ZipDecryptStream(zis, Password, entry.GetCrc(), entry.GetDosTime());
			}

			// CRC checking is off only for entries where HasAes256 is true.
			bool verifyCrc = !entry.HasAes256();
			// Method 0 is copied unchanged, 8, 9 and 98 share InflateStream with different
			// inflaters, and 12 uses Bzip2. Any other method throws.
			switch (type)
			{
			case 0:
				{
					zis = new CrcCheckStream(zis, (int)(entry.GetCrc() & 0xFFFFFFFFL), verifyCrc);
					break;
				}
			case 8:
				{
					zis = new InflateStream(zis, new FenreNix.Inflater(), 4096, (int)(entry.GetCrc() & 0xFFFFFFFFL), verifyCrc);
					break;
				}
			case 9:
				{
					zis = new InflateStream(zis, new FenreNix.LargeWindowInflater(), 4096, (int)(entry.GetCrc() & 0xFFFFFFFFL), verifyCrc);
					break;
				}
			case 98:
				{
					zis = new InflateStream(zis, new FenreNix.VendorInflater(entry.GetCompressedSize()), 4096, (int)(entry.GetCrc() & 0xFFFFFFFFL), verifyCrc);
					break;
				}
			case 12:
				{
					zis = new Bzip2InputStream(zis, new Bzip2EntryInflater(), 4096, (int)(entry.GetCrc() & 0xFFFFFFFFL), verifyCrc);
					break;
				}

			default:
				throw new ConnectionException(199, "Unsupported compression method");
			}
			return zis;
		}

		/// <summary>
		/// The reader is not closed a second time after BeginUpdate. Clearing Entries makes
		/// OpenEntryStream report the archive as closed.
		/// </summary>
		public virtual void Flush() {
			if (!readState.IsFinal)
				ArchiveReader.Flush();
			Entries = null;
		}

		/// <summary>
		/// Records the modification time for Refresh and HasPendingChanges. In-memory archives keep
		/// their recorded value.
		/// </summary>
		public void BeginUpdate() {
			ArchiveReader.Flush();
			readState.IsFinal = true;
			if (ArchiveReader.HasFile()) {
				long ft = new FileWrapper(FilePath).LastModifiedMillis();
				readState.Offset = ft;
			}
		}

		/// <summary>
		/// The recorded time is reset to 0 in both branches.
		/// </summary>
		public void CancelUpdate() {
			if (readState.IsFinal) {
				readState.IsFinal = false;
			}
			else {
				ArchiveReader.Flush();
			}
			readState.Offset = 0;
		}

		/// <summary>
		/// Reparses only when the file time differs from the recorded one. For example, recording T
		/// and finding T' reloads Entries, while an unchanged time keeps them with the new reader.
		/// After CancelUpdate the recorded value is 0, so any nonzero time reloads.
		/// </summary>
		public void Refresh() {
			if (ArchiveReader.HasFile()) {
				readState.IsFinal = false;
				FileWrapper file = new FileWrapper(FilePath);
				ArchiveReader = new DataInputReader(file, "r");
				long ft = new FileWrapper(FilePath).LastModifiedMillis();
				if (readState.Offset != ft) {
					Entries = null;
					try {
						ReadCentralDirectory();
					}
					catch (System.IO.IOException e) {
						ArchiveReader.Flush();
						throw e;
					}
				}
			}
		}

		/// <summary>
		/// In-memory archives always report false.
		/// </summary>
		public bool HasPendingChanges() {
			bool retVal;
			if (!ArchiveReader.HasFile()) {
				retVal = false;
			}
			else {
				retVal = (readState.Offset != new FileWrapper(FilePath).LastModifiedMillis());
			}
			return retVal;
		}

		/// <summary>
		/// The largest value a 32-bit field holds. In this class only the path constructor uses it;
		/// the rewrite methods compare against ZipConstants.Zip32Limit.
		/// </summary>
		internal static long Zip32Limit = 0xffffffffL;
	}
	#endregion

}
