/*
 * Reads a ZIP archive's central directory from a byte array or stream, hands out its entries,
 * opens decrypting and decompressing streams for single entries, and rewrites file-backed archives
 * to delete or replace entries. The constructors call ReadCentralDirectory, which scans backwards
 * for the end record, follows the Zip64 records when 32-bit fields hold all ones, and fills
 * Entries. OpenEntry then checks an entry's local header against that directory and stacks a
 * segment stream, an optional decryption stream and a decoder. DeleteEntries and Update walk the
 * old file forward into a temporary file: entry data, then central directory, then trailing
 * records, patching offsets, sizes and counts; then they swap the file in and reread the
 * directory. ExtraData is shared scratch state for extra-field parsing, and BeginSession,
 * EndSession and Reopen track the file's timestamp so that a changed file is parsed again.
 */
using System.IO;

namespace EltaFen
{
// Wraps the contents of a ZIP archive.
internal class ZipArchive2
{
	/// <summary>
	/// Set once any 32-bit field is all ones or the end record points to Zip64 records, and never
	/// cleared afterwards. Later entries then also go through ApplyZip64Extra, and the rewrite
	/// methods emit Zip64 trailing records.
	/// </summary>
	protected internal bool Zip64Required;

	/// <summary>
	/// Created by ReadCentralDirectory at the first entry whose J() is true, and passed to every
	/// AesDecryptStream that OpenEntry builds.
	/// </summary>
	internal AesKeyMaterial CryptoContext;

	internal StreamAdapter ArchiveStream;

	/// <summary>
	/// Null after Close, and during Reopen before the directory is read again; OpenEntry refuses to
	/// work while it is null.
	/// </summary>
	internal ArchiveEntry[] Entries;

	/// <summary>
	/// Absolute position of the first central directory header, from the end record or the Zip64
	/// record; the rewrite methods also use it as the end of the last entry's data.
	/// </summary>
	internal long CentralDirectoryOffset;

	/// <summary>
	/// An empty string selects the default codec in ReadText and EncodeName; any other value is
	/// passed on as an encoding name.
	/// </summary>
	internal string NameEncoding;

	internal string Comment;

	internal string ArchivePath;

	/// <summary>
	/// Starts as an empty array rather than null, so OpenEntry can test Length to find that no
	/// password was set.
	/// </summary>
	protected internal byte[] Password;

	/// <summary>
	/// -1 until a directory is read; after that, the count from the end record, or the Zip64 total
	/// when the end record holds 65535.
	/// </summary>
	public int EntryCount;

	/// <summary>
	/// Scratch buffer for FindExtraField: with remove set, it receives the input minus the matched
	/// block, which is how ApplyZip64Extra strips the Zip64 block from an entry.
	/// </summary>
	internal byte[] ExtraData;

	/// <summary>
	/// 2000-byte buffer reused across CopyBytes calls and allocated on first use.
	/// </summary>
	private byte[] copyBuffer;

	/// <summary>
	/// File timestamp taken by BeginSession; EndSession resets it to 0, so Reopen and IsModified
	/// then treat any nonzero timestamp as a change.
	/// </summary>
	private long lastModified;

	/// <summary>
	/// IsOpen holds the lenient flag that relaxes the disk-count and version checks; IsDirty marks
	/// an open session, during which Close and EndSession skip the flush.
	/// </summary>
	private ConnectionOptions.ConnectionState2 state;

	/// <summary>
	/// 2^32 - 1, the all-ones 32-bit value that ZIP headers store when the real value is kept in a
	/// Zip64 field.
	/// </summary>
	internal static long Mask32 = 4294967295L;

	// Sets the key used to decrypt encrypted entries.
	public virtual void SetPassword(byte[] password)
	{
		this.Password = password;
	}

	/// <summary>
	/// Sets defaults only; the other constructors chain here and then parse.
	/// </summary>
	public ZipArchive2(ProgressSink owner)
	{
		this.Zip64Required = false;
		bool isOpen = false;
		this.state.IsOpen = isOpen;
		this.CryptoContext = null;
		this.CentralDirectoryOffset = 0L;
		this.NameEncoding = bw.Y("\nܱﲭ뿡᱅お⼝㑟㑥㈣㜧ᔩᦫ纯ꅱ鳰㳳ࢵ⶷ꙹុ搽₿䣁㩃哅芇畉蚋額\u0a4f獑꧓⣕美碗ѷ଻ꎸ砸蒾괼⧾㧀㋂⪄㈆戈晊䡌⺎⦐", 0, 68);
		this.Comment = bw.Y("眀Ḃ뵄⁆㩈㸊䉌暎ᩐ᭒棔牖᱘⍚㡜⹞損蹠겢䳤穦Ϩéꫪﭬﻮ獰걲畴釶Ꞹ磼峾Ᾰ鿂梄涆韈糊", 49, 31);
		this.ArchivePath = bw.Y(eII.mW, 80, 0);
		this.Password = new byte[0];
		this.EntryCount = -1;
		this.ExtraData = null;
		this.lastModified = 0L;
		bool isDirty = false;
		this.state.IsDirty = isDirty;
		object sink = owner;
		// HandleError reports through this owner, so it must be set before any entry is verified.
		this.state.Owner = (sink as ProgressSink);
	}

	public ZipArchive2(byte[] data, string nameEncoding, ProgressSink owner, bool lenient) : this(owner)
	{
		ZipArchive2 archive = this;
		// lenient is stored as IsOpen, which skips the total-disk check and the version cap in
		// ReadZip64EndOfCentralDirectory.
		bool isOpen = lenient;
		archive.state.IsOpen = isOpen;
		this.NameEncoding = nameEncoding;
		this.ArchivePath = string.Empty;
		this.ArchiveStream = new StreamAdapter(data);
		// Parsing happens in the constructor, so a malformed archive throws ArchiveException
		// before the object is returned.
		this.ReadCentralDirectory();
	}

	public ZipArchive2(StreamAdapter2 source, string nameEncoding, ProgressSink owner, bool lenient) : this(owner)
	{
		ZipArchive2 archive = this;
		bool isOpen = lenient;
		archive.state.IsOpen = isOpen;
		this.NameEncoding = nameEncoding;
		this.ArchivePath = string.Empty;
		this.ArchiveStream = new StreamAdapter(source);
		this.ReadCentralDirectory();
	}

	/// <summary>
	/// Builds the value least significant byte first by walking from the last byte down and
	/// shifting left by 8 each step; the bytes 0x34 0x12 give 0x1234.
	/// </summary>
	private static long ReadLittleEndian(byte[] data, int offset, int length)
	{
		// Rejects a read whose last byte would fall past the end of the array; for a 4-byte read
		// on a 10-byte array the largest allowed offset is 6.
		if (offset > data.Length - length)
		{
			throw new IOException("Internal out of bounds error in ParseLeShort.");
		}

		long value = 0L;
		for (int i = length - 1; i >= 0; i--)
		{
			value = (value << 8 | (long)((ulong)data[offset + i] & 255UL));
		}

		return value;
	}

	// Parses a little endian number from an array.
	public static int ReadInt16At(byte[] data, int offset)
	{
		// Only the low 16 bits are filled, so the result lies between 0 and 65535.
		int value = (int)ZipArchive2.ReadLittleEndian(data, offset, 2);
		return value;
	}

	// Parses a little endian number from an array.
	public static int ReadInt32At(byte[] data, int offset)
	{
		// Values of 2^31 and above wrap to negative ints in this cast.
		int value = (int)ZipArchive2.ReadLittleEndian(data, offset, 4);
		return value;
	}

	public static long ReadInt64At(byte[] data, int offset)
	{
		// Eight bytes fill the whole long, so a top byte of 0x80 or more gives a negative result.
		long value = ZipArchive2.ReadLittleEndian(data, offset, 8);
		return value;
	}

	// Reads a single byte.
	internal int ReadByte()
	{
		// The mask keeps the result between 0 and 255.
		int value = (int)(this.ArchiveStream.ReadSingleByte() & 255);
		return value;
	}

	// Reads a little endian short.
	internal int ReadUInt16()
	{
		// C# evaluates the left operand first, so the first byte read becomes the low byte;
		// swapping the operands would read big-endian.
		int value = this.ReadByte() | this.ReadByte() << 8;
		return value;
	}

	// Reads a little endian int.
	internal int ReadUInt32()
	{
		// The result is a signed int: a stored 0xFFFFFFFF comes back as -1, which is why callers
		// mask with 4294967295L before they compare.
		int value = this.ReadUInt16() | this.ReadUInt16() << 16;
		return value;
	}

	internal long ReadUInt64()
	{
		// Each half is masked before combining, so a negative low half does not spread sign bits
		// into the high half.
		long value = ((long)this.ReadUInt32() & 4294967295L) | (((long)this.ReadUInt32() & 4294967295L) << 32);
		return value;
	}

	internal string ReadText(int length)
	{
		byte[] array = new byte[length];
		this.ArchiveStream.Read(array, 0, array.Length);
		// Entry names, entry comments and the archive comment are all decoded here with the same
		// encoding choice.
		string result = (S3FileService.S3Location.StringEquals(this.NameEncoding, string.Empty, 838, 828) ? CertificateCodec.DecodeDefaultText(array) : CertificateCodec.DecodeWithNamedEncoding(array, this.NameEncoding));
		return result;
	}

	/// <summary>
	/// Called with the position of the classic end record. It scans back from 20 bytes before that
	/// record for the locator signature, follows the locator to the Zip64 end record, and replaces
	/// EntryCount and CentralDirectoryOffset with its 64-bit values.
	/// </summary>
	internal void ReadZip64EndOfCentralDirectory(long endRecordPosition)
	{
		// Starts one byte past the target because the loop decrements before its first seek, so
		// the first probe is at endRecordPosition - 20.
		long position = endRecordPosition - 20L + 1L;
		do
		{
			position -= 1L;
			// 65557 is the 22-byte end record plus the largest comment of 65535 bytes, the
			// farthest back from the end of the stream that the search may go.
			if (position < 0L || this.ArchiveStream.Length - position > 65557L)
			{
				throw new ArchiveException(101, "The central directory was not found.");
			}

			this.ArchiveStream.Seek(position);
		}
		while (this.ReadUInt32() != 117853008);

		// Number of the disk that holds the Zip64 end record; only disk 0 is accepted.
		if (this.ReadUInt32() != 0)
		{
			throw new ArchiveException(101, "Archives spanning multiple disks are not supported.");
		}

		long zip64EndOffset = this.ReadUInt64();
		// The total-disk count must be 1 unless lenient. With lenient set, short-circuiting skips
		// reading the count, which does no harm because the next step seeks.
		if (!(this.state.IsOpen || this.ReadUInt32() == 1))
		{
			throw new ArchiveException(101, "Archives spanning multiple disks are not supported.");
		}

		this.ArchiveStream.Seek(zip64EndOffset);
		int signature = this.ReadUInt32();
		if (signature != 101075792)
		{
			throw new ArchiveException(101, "The Zip64 central directory was not found.");
		}

		// Skips the record size and the version-made-by field.
		this.ReadUInt64();
		this.ReadUInt16();
		int versionNeeded = this.ReadUInt16();
		if (!this.state.IsOpen && versionNeeded > 45)
		{
			throw new ArchiveException(101, "The archive was created using an unsupported version of Zip.");
		}

		// Reads both 4-byte disk numbers at once, so both must be zero.
		long diskNumbers = this.ReadUInt64();
		if (diskNumbers != 0L)
		{
			throw new ArchiveException(101, "Archives spanning multiple disks are not supported.");
		}

		// Skips the entries-on-this-disk count and uses the total instead; the directory size is
		// skipped after it.
		this.ReadUInt64();
		long totalEntries = this.ReadUInt64();
		this.ReadUInt64();
		long centralDirectoryOffset = this.ReadUInt64();
		long streamLength = this.ArchiveStream.Length;
		if (centralDirectoryOffset < 0L || centralDirectoryOffset > streamLength)
		{
			throw new ArchiveException(101, "The central directory was not found.");
		}

		// Every central directory header takes at least 46 bytes.
		if (totalEntries < 0L || totalEntries > (streamLength - centralDirectoryOffset) / 46L)
		{
			// For example, 460 bytes between the directory offset and the end of the stream allow
			// at most 10 entries.
			throw new ArchiveException(101, "Invalid number of entries in the Zip64 central directory.");
		}

		this.EntryCount = (int)totalEntries;
		this.CentralDirectoryOffset = centralDirectoryOffset;
	}

	private byte[] ExtractZip64ExtraField()
	{
		// Header ID 1 is the Zip64 extended-information block; remove=true strips it from
		// ExtraData as a side effect.
		byte[] result = (byte[])this.FindExtraField(this.ExtraData, 1, true);
		return result;
	}

	/// <summary>
	/// Walks the extra field as a chain of blocks, each a 2-byte ID, a 2-byte size and that many
	/// data bytes, and returns a copy of the first block whose ID matches. An empty input or no
	/// match gives an empty array. With remove set, the remainder is stored in ExtraData, not in
	/// the array passed in.
	/// </summary>
	private byte[] FindExtraField(byte[] extra, int headerId, bool remove)
	{
		if (extra.Length == 0)
		{
			return new byte[0];
		}

		if (extra.Length < 4)
		{
			throw new ArchiveException(101, "Invalid format for extra data.");
		}

		int position = 0;
		while (position != extra.Length)
		{
			// Each block needs at least its 4-byte header; a skip that overshoots the end also
			// lands here and throws.
			if (extra.Length < position + 4)
			{
				throw new ArchiveException(101, "Invalid format for extra data.");
			}

			int id = ZipArchive2.ReadInt16At(extra, position);
			int size = ZipArchive2.ReadInt16At(extra, position + 2);
			if (id != headerId)
			{
				position += 4 + size;
				continue;
			}

			byte[] array = new byte[size];
			// The size is bounds-checked only for the matching block; a bad size in any other
			// block is caught by the header check on the next pass.
			if (position + 4 + size > extra.Length)
			{
				throw new ArchiveException(101, "Unexpected end to extra data.");
			}

			ArrayCopier.w(extra, position + 4, array, 0, array.Length);
			if (!remove)
			{
				return array;
			}

			// Example: 30 bytes with a match at position 10 of size 8 leave 18 bytes; bytes 0 to 9
			// are kept, 10 to 21 dropped, and 22 to 29 moved to 10.
			this.ExtraData = new byte[extra.Length - (array.Length + 4)];
			ArrayCopier.w(extra, 0, this.ExtraData, 0, position);
			ArrayCopier.w(extra, position + 4 + array.Length, this.ExtraData, position, this.ExtraData.Length - position);
			return array;
		}

		return new byte[0];
	}

	// Applies the Zip64 extended values to a regular entry.
	private void ApplyZip64Extra(ArchiveEntry entry)
	{
		// Round-trips through ExtraData: the Zip64 block is pulled out and the rest written back
		// to the entry, so later rewrites see the extra data without it.
		this.ExtraData = entry.Ex();
		byte[] array = this.ExtractZip64ExtraField();
		entry.nS(this.ExtraData);
		int offset = 0;
		if (array.Length > 0)
		{
			// Any Zip64 block marks the entry, even one that supplies none of the values below.
			entry.n(true);
		}

		// The 8-byte values come in a fixed order: uncompressed size, compressed size, then local
		// header offset. Each is present only if its 32-bit field is all ones, and offset moves
		// past only the values that were present.
		if (entry.c() == 4294967295L)
		{
			entry.p(ZipArchive2.ReadInt64At(array, offset));
			offset += 8;
		}

		if (entry.p() == 4294967295L)
		{
			entry.k(ZipArchive2.ReadInt64At(array, offset));
			offset += 8;
		}

		if (entry.Ei() == 4294967295L)
		{
			entry.nO(ZipArchive2.ReadInt64At(array, offset));
			offset += 8;
		}

		// The block must hold exactly the values used; with both sizes all ones it must be 16
		// bytes long.
		if (offset != array.Length)
		{
			throw new ArchiveException(101, "Invalid Zip64 Extra Data Header. [" + offset + "]");
		}
	}

	// Reads the Zip64 extended header of a local entry.
	private ArchiveEntry ReadLocalZip64Extra(byte[] extra)
	{
		// The temporary entry only carries the two sizes back to VerifyLocalHeader.
		ArchiveEntry entry = new ArchiveEntry("dummy");
		this.ExtraData = extra;
		byte[] array = this.ExtractZip64ExtraField();
		int offset = 0;
		// The local block holds both sizes, uncompressed first, whichever 32-bit field was all
		// ones; a missing block gives an empty array, and the first read then throws IOException.
		entry.p(ZipArchive2.ReadInt64At(array, offset));
		offset += 8;
		entry.k(ZipArchive2.ReadInt64At(array, offset));
		offset += 8;
		if (offset != array.Length)
		{
			throw new ArchiveException(101, "Invalid Zip64 Local Extra Data Header. [" + offset + "]");
		}

		return entry;
	}

	// Reads the central directory of the archive.
	internal void ReadCentralDirectory()
	{
		// The end record is at least 22 bytes long, so the search starts 22 bytes before the end
		// and steps back one byte per probe.
		long position = this.ArchiveStream.Length - 22L;
		do
		{
			if (position < 0L || this.ArchiveStream.Length - position > 65557L)
			{
				throw new ArchiveException(101, "The central directory was not found.");
			}

			// Post-decrement: the probe uses the current position, and the next probe moves one
			// byte back.
			this.ArchiveStream.Seek(position--);
		}
		while (this.ReadUInt32() != 101010256);

		// The signature read left the stream 4 bytes past the record start; the entry count is at
		// +10, the directory offset at +16 and the comment length at +20.
		long endRecord = this.ArchiveStream.GetPosition() - 4L;
		// Number of this disk, which must be zero.
		if (this.ReadUInt16() != 0)
		{
			throw new ArchiveException(101, "Archives spanning multiple disks are not supported.");
		}

		this.ArchiveStream.Seek(endRecord + 10L);
		this.EntryCount = this.ReadUInt16();
		this.ArchiveStream.Seek(endRecord + 16L);
		this.CentralDirectoryOffset = ((long)this.ReadUInt32() & 4294967295L);
		// 65535 entries or an all-ones offset means the real values are in the Zip64 records, and
		// those overwrite both fields.
		if (this.CentralDirectoryOffset == 4294967295L || this.EntryCount == 65535)
		{
			this.Zip64Required = true;
			this.ReadZip64EndOfCentralDirectory(endRecord);
		}

		// Seeks back because the Zip64 lookup left the stream elsewhere.
		this.ArchiveStream.Seek(endRecord + 20L);
		int commentLength = this.ReadUInt16();
		if (commentLength > 0)
		{
			this.Comment = this.ReadText(commentLength);
		}

		this.ArchiveStream.Seek(this.CentralDirectoryOffset);
		// Headers are read in sequence: after the fixed 46 bytes come the name, the extra field
		// and the comment, so each pass ends at the start of the next header.
		this.Entries = new ArchiveEntry[this.EntryCount];
		for (int i = 0; i < this.EntryCount; i++)
		{
			long headerStart = this.ArchiveStream.GetPosition();
			if (this.ReadUInt32() != 33639248)
			{
				throw new ArchiveException(101, "Wrong central directory signature.");
			}

			// Skips version-made-by at +4.
			this.ArchiveStream.Seek(headerStart + 6L);
			int versionNeeded = this.ReadUInt16();
			this.ArchiveStream.Seek(headerStart + 8L);
			int flags = this.ReadUInt16();
			bool encrypted = (flags & 1) == 1;
			int method = this.ReadUInt16();
			int dosTime = this.ReadUInt32();
			int crc = this.ReadUInt32();
			long compressedSize = ((long)this.ReadUInt32() & 4294967295L);
			long size = ((long)this.ReadUInt32() & 4294967295L);
			int nameLength = this.ReadUInt16();
			int extraLength = this.ReadUInt16();
			int entryCommentLength = this.ReadUInt16();
			// Skips the disk-start and internal-attribute fields.
			this.ReadUInt16();
			this.ReadUInt16();
			int externalAttributes = this.ReadUInt32();
			this.ArchiveStream.Seek(headerStart + 42L);
			long localHeaderOffset = ((long)this.ReadUInt32() & 4294967295L);
			// Any all-ones field turns on Zip64 handling for this entry and every later one.
			if (localHeaderOffset == 4294967295L || compressedSize == 4294967295L || size == 4294967295L)
			{
				this.Zip64Required = true;
			}

			string name = this.ReadText(nameLength);
			ArchiveEntry entry = new ArchiveEntry(name);
			// Method 99 is not stored as the method; the entry is flagged instead.
			if (method != 99)
			{
				entry.X(method);
			}
			else
			{
				entry.nM(true);
			}

			// The CRC is widened as unsigned, so values of 2^31 and above stay positive.
			entry.i((long)crc & 4294967295L);
			entry.p(size);
			entry.k(compressedSize);
			entry.nD(dosTime);
			entry.v(encrypted);
			entry.ng(flags);
			entry.nl(versionNeeded);
			entry.nj(externalAttributes);
			entry.nA(i);
			entry.nO(localHeaderOffset);
			if (extraLength > 0)
			{
				byte[] extra = new byte[extraLength];
				this.ArchiveStream.Read(extra, 0, extraLength);
				entry.nS(extra);
				// Runs for every entry once Zip64Required is set; an entry without a Zip64 block
				// gives an empty array, which passes only if none of its fields is all ones.
				if (this.Zip64Required)
				{
					this.ApplyZip64Extra(entry);
				}

				// General-purpose bit 6 selects parsing of the block with header ID 23.
				if ((flags & 64) != 0)
				{
					byte[] headerFlags = this.FindExtraField(extra, 23, false);
					if (headerFlags != null && headerFlags.Length > 0)
					{
						entry.ParseHeaderFlags(headerFlags);
					}
				}

				// For entries whose J() is true, the block with ID 39169 goes to ParseExtraData,
				// and one AesKeyMaterial is created for the whole archive.
				if (entry.J())
				{
					byte[] aesData = this.FindExtraField(extra, 39169, false);
					entry.ParseExtraData(aesData);
					if (this.CryptoContext == null)
					{
						this.CryptoContext = new AesKeyMaterial();
					}
				}
			}

			if (entryCommentLength > 0)
			{
				// The comment follows the extra field in the stream, so it has to be read after
				// it.
				entry.nb(this.ReadText(entryCommentLength));
			}

			this.Entries[i] = entry;
		}
	}

	// Returns the entry at the specified index.
	public ArchiveEntry GetEntry(int index)
	{
		// Only the array's own bounds check applies; an index outside 0 to EntryCount - 1 throws
		// IndexOutOfRangeException.
		ArchiveEntry result = this.Entries[index];
		return result;
	}

	/// <summary>
	/// Lets the owner decide whether a verification error is fatal: the one-element array starts as
	/// canContinue, the owner's Y call may change it, and if it ends false the error is thrown.
	/// </summary>
	protected internal void HandleError(bool canContinue, ArchiveException error, int index)
	{
		bool[] handled = new bool[]
		{
			canContinue
		};
		this.state.Owner.Y(error.v(), 0, index, this.ArchivePath, handled);
		if (!handled[0])
		{
			throw error;
		}
	}

	// Checks the local header of an entry and returns the offset of its data.
	private long VerifyLocalHeader(ArchiveEntry entry, int index)
	{
		// Local header layout: signature, version at +4, flags at +6, method at +8, time at +10,
		// CRC at +14, sizes at +18 and +22, name and extra lengths at +26 and +28, and variable
		// fields from +30.
		long headerOffset = entry.Ei();
		this.ArchiveStream.Seek(headerOffset);
		if (this.ReadUInt32() != 67324752)
		{
			// Structural mismatches start as fatal; only the time mismatch below starts as
			// continuable.
			this.HandleError(false, new ArchiveException(101, "Wrong local header signature"), index);
		}

		this.ArchiveStream.Seek(headerOffset + 6L);
		int flags = this.ReadUInt16();
		if (entry.b() != ((flags & 1) == 1))
		{
			this.HandleError(false, new ArchiveException(101, "Encryption bit mismatch"), index);
		}

		if (entry.i() != this.ReadUInt16())
		{
			this.HandleError(false, new ArchiveException(101, "Compression method mismatch"), index);
		}

		long dosTime = this.ReadUInt32();
		// A zero local time counts as absent and is not compared.
		if (dosTime != 0L && entry.GetDosTime() != dosTime)
		{
			this.HandleError(true, new ArchiveException(101, "Dos time mismatch"), index);
		}

		this.ArchiveStream.Seek(headerOffset + 26L);
		int nameLength = this.ReadUInt16();
		int extraLength = this.ReadUInt16();
		// Example: a header at 1000 with a 12-byte name and no extra field puts the data at 1042.
		long dataStart = headerOffset + 30L + (long)nameLength + (long)extraLength;
		long size = 0L;
		long compressedSize = 0L;
		// Bit 3 means the CRC and sizes follow the data in a descriptor, so the local values are
		// not compared and the data start is returned at once.
		if ((flags & 8) == 8)
		{
			return dataStart;
		}

		this.ArchiveStream.Seek(headerOffset + 14L);
		if (entry.t() != ((long)this.ReadUInt32() & 4294967295L))
		{
			this.HandleError(false, new ArchiveException(101, "CRC mismatch"), index);
		}

		long localCompressedSize = ((long)this.ReadUInt32() & 4294967295L);
		long localSize = ((long)this.ReadUInt32() & 4294967295L);
		if (localCompressedSize != 4294967295L)
		{
			compressedSize = localCompressedSize;
		}

		if (localSize != 4294967295L)
		{
			size = localSize;
		}

		// If either local size is all ones, both sizes come from the local Zip64 block and
		// override the 32-bit values already taken.
		if (localCompressedSize == 4294967295L || localSize == 4294967295L)
		{
			this.ArchiveStream.Seek(headerOffset + 30L + (long)nameLength);
			byte[] extra = new byte[extraLength];
			for (int i = 0; i < extraLength; i++)
			{
				extra[i] = this.ArchiveStream.ReadSingleByte();
			}

			ArchiveEntry zip64 = this.ReadLocalZip64Extra(extra);
			compressedSize = zip64.p();
			size = zip64.c();
		}

		if (size != entry.c())
		{
			this.HandleError(false, new ArchiveException(101, "Decompressed size mismatch in local header"), index);
		}

		if (compressedSize != entry.p())
		{
			this.HandleError(false, new ArchiveException(101, "Ccompressed size mismatch in local header"), index);
		}

		return dataStart;
	}

	// Writes a number of the given byte count, little-endian.
	private void WriteLittleEndian(ArchiveWriter writer, long value, int count)
	{
		// Low byte first; value -1 with count 4 writes four 0xFF bytes, the all-ones marker.
		for (int i = 0; i < count; i++)
		{
			writer.Write((int)((byte)(value >> 8 * i)));
		}
	}

	// Copies bytes from the source to the writer; a negative count copies to the end.
	private void CopyBytes(StreamAdapter source, ArchiveWriter writer, long count, ZipArchive progress)
	{
		if (this.copyBuffer == null)
		{
			this.copyBuffer = new byte[2000];
		}

		// Example: a count of 4500 copies 2000, 2000, then 500 bytes. A negative count keeps
		// taking 2000-byte chunks until a short read.
		long remaining = count;
		while (remaining != 0L)
		{
			// When progress is given and ThrowUnspecifiedError returns true, the copy stops before
			// the next chunk; callers check again to abandon the rewrite.
			if (progress != null)
			{
				if (progress.ThrowUnspecifiedError())
				{
					return;
				}

				progress.U(0);
			}

			int chunk = ((remaining > 2000L || remaining <= -1L) ? 2000 : ((int)remaining));
			int read = source.Read(this.copyBuffer, 0, chunk);
			writer.WriteBytes(this.copyBuffer, 0, read);
			// A read shorter than the chunk ends the copy, which is how a negative count stops at
			// the end of the stream.
			remaining = (read == chunk) ? remaining - chunk : 0L;
		}
	}

	// Deletes the entries marked true in the filter by rewriting the archive to a temporary file.
	public void DeleteEntries(bool[] remove, ZipArchive progress)
	{
		// Only a file can be rewritten and swapped in, so in-memory archives are refused before
		// anything is written.
		if (!this.ArchiveStream.IsFileBacked())
		{
			throw new IOException("Delete is not currently supported for in-memory archives.");
		}

		EntryInfo tempFile = EntryInfo.i("ipwz", "tmp");
		ArchiveWriter writer = new ArchiveWriter(tempFile);
		// The first pass copies or skips entry data in file order. An entry's span runs from its
		// local header offset to the next entry's, or to the directory for the last entry, so
		// Entries must be in file order with the first entry at offset 0.
		this.ArchiveStream.Seek(0L);
		long[] newOffsets = new long[this.Entries.Length];
		long dataSize = 0L;
		int keptCount = 0;
		for (int i = 0; i < this.Entries.Length; i++)
		{
			long entrySize;
			if (i == this.Entries.Length - 1)
			{
				// Example: offsets 0, 500 and 1200 with the directory at 2000 give spans of 500,
				// 700 and 800; deleting the middle entry gives new offsets 0 and 500 and a
				// dataSize of 1300.
				entrySize = this.CentralDirectoryOffset - this.Entries[i].Ei();
			}
			else
			{
				entrySize = this.Entries[i + 1].Ei() - this.Entries[i].Ei();
			}

			if (!remove[i])
			{
				keptCount++;
				this.CopyBytes(this.ArchiveStream, writer, entrySize, progress);
				// progress is used here without a null check, so this method needs a non-null
				// progress.
				if (progress.ThrowUnspecifiedError())
				{
					writer.Close();
					tempFile.c();
					return;
				}

				newOffsets[i] = dataSize;
				dataSize += entrySize;
			}
			else
			{
				long toSkip = entrySize;
				// Skip takes an int, so spans over 10^9 bytes are skipped in pieces.
				int maxSkip = 1000000000;
				while (toSkip > (long)maxSkip)
				{
					this.ArchiveStream.Skip(maxSkip);
					toSkip -= (long)maxSkip;
				}

				this.ArchiveStream.Skip((int)toSkip);
			}
		}

		int centralSize = 0;
		for (int i = 0; i < this.Entries.Length; i++)
		{
			// Second pass: the stream now sits at the old central directory. Each header's lengths
			// and 32-bit sizes are read first, then the stream returns to the header start to copy
			// or skip it.
			long headerStart = this.ArchiveStream.GetPosition();
			this.ArchiveStream.Seek(headerStart + 28L);
			int nameLength = this.ReadUInt16();
			this.ArchiveStream.Seek(headerStart + 32L);
			int commentLength = this.ReadUInt16();
			this.ArchiveStream.Seek(headerStart + 30L);
			int extraLength = this.ReadUInt16();
			// Stored sizes: 0xFFFFFFFF marks a value kept in the Zip64 field.
			this.ArchiveStream.Seek(headerStart + 20L);
			long storedCompressed = this.ReadUInt32() & 0xFFFFFFFFL;
			long storedUncompressed = this.ReadUInt32() & 0xFFFFFFFFL;
			this.ArchiveStream.Seek(headerStart);
			if (remove[i])
			{
				// A removed header is 46 fixed bytes plus its name, comment and extra field.
				this.ArchiveStream.Skip(46);
				this.ArchiveStream.Skip(nameLength + commentLength + extraLength);
			}
			else
			{
				// The Zip64 block gets 8 bytes for each value that needs it, plus a 4-byte ID and
				// size header; a compressed size and a new offset both above MaxZip32Size give 8 +
				// 8 + 4 = 20.
				int zip64Length = 0;
				if (this.Entries[i].p() > ZipConstants.MaxZip32Size || storedCompressed == 0xFFFFFFFFL)
				{
					zip64Length += 8;
				}

				if (this.Entries[i].c() > ZipConstants.MaxZip32Size || storedUncompressed == 0xFFFFFFFFL)
				{
					zip64Length += 8;
				}

				if (newOffsets[i] > ZipConstants.MaxZip32Size)
				{
					zip64Length += 8;
				}

				if (zip64Length > 0)
				{
					zip64Length += 4;
				}

				// Copies the fixed header up to and including the name-length field, then writes
				// the new extra length in place of the old one.
				this.CopyBytes(this.ArchiveStream, writer, 30L, null);
				// Once ApplyZip64Extra has stripped the old Zip64 block from Ex(), the new block
				// is counted only once.
				this.WriteLittleEndian(writer, (long)(zip64Length + this.Entries[i].Ex().Length), 2);
				this.ArchiveStream.Skip(2);
				// Comment length, disk start, internal and external attributes: 2 + 2 + 2 + 4
				// bytes, copied unchanged.
				this.CopyBytes(this.ArchiveStream, writer, 10L, null);
				// The new local header offset replaces the old one, or all ones when the real
				// value goes into the Zip64 block.
				if (newOffsets[i] > ZipConstants.MaxZip32Size)
				{
					this.WriteLittleEndian(writer, -1L, 4);
				}
				else
				{
					this.WriteLittleEndian(writer, newOffsets[i], 4);
				}

				this.ArchiveStream.Skip(4);
				this.CopyBytes(this.ArchiveStream, writer, (long)nameLength, null);
				if (zip64Length > 0)
				{
					// Rebuilt Zip64 block: ID 1, data size, then the values in the format's order
					// of uncompressed size, compressed size and offset.
					this.WriteLittleEndian(writer, 1L, 2);
					this.WriteLittleEndian(writer, (long)(zip64Length - 4), 2);
					if (this.Entries[i].c() > ZipConstants.MaxZip32Size || storedUncompressed == 0xFFFFFFFFL)
					{
						this.WriteLittleEndian(writer, this.Entries[i].c(), 8);
					}

					if (this.Entries[i].p() > ZipConstants.MaxZip32Size || storedCompressed == 0xFFFFFFFFL)
					{
						this.WriteLittleEndian(writer, this.Entries[i].p(), 8);
					}

					if (newOffsets[i] > ZipConstants.MaxZip32Size)
					{
						this.WriteLittleEndian(writer, newOffsets[i], 8);
					}
				}

				writer.Write(this.Entries[i].Ex());
				this.ArchiveStream.Skip(extraLength);
				this.CopyBytes(this.ArchiveStream, writer, (long)commentLength, null);
				// Running size of the new directory, used by the trailing records.
				centralSize += 46 + nameLength + commentLength + this.Entries[i].Ex().Length + zip64Length;
			}
		}

		// The Zip64 end record and locator must directly follow the directory. The copy keeps the
		// signature, record size, versions and disk numbers (24 bytes) and rewrites the counts,
		// size and offset. It then keeps the locator's signature and disk and points the locator
		// at dataSize + centralSize, where the new Zip64 record starts.
		if (this.Zip64Required)
		{
			this.CopyBytes(this.ArchiveStream, writer, 24L, null);
			this.WriteLittleEndian(writer, (long)keptCount, 8);
			this.WriteLittleEndian(writer, (long)keptCount, 8);
			this.WriteLittleEndian(writer, (long)centralSize, 8);
			// The directory now starts right after the kept data.
			this.WriteLittleEndian(writer, dataSize, 8);
			this.ArchiveStream.Skip(32);
			this.CopyBytes(this.ArchiveStream, writer, 8L, null);
			this.WriteLittleEndian(writer, dataSize + (long)centralSize, 8);
			this.ArchiveStream.Skip(8);
			this.CopyBytes(this.ArchiveStream, writer, 4L, null);
		}

		// Copies the end record's signature and its two disk numbers.
		this.CopyBytes(this.ArchiveStream, writer, 8L, null);
		int recordCount = keptCount;
		// Counts above 65534 are written as 65535, which makes readers use the Zip64 count.
		if (recordCount > 65534)
		{
			recordCount = 65535;
		}

		for (int i = 0; i < 2; i++)
		{
			this.WriteLittleEndian(writer, (long)recordCount, 2);
		}

		this.WriteLittleEndian(writer, (long)centralSize, 4);
		// With Zip64 records the offset field is all ones; otherwise only the low 32 bits of
		// dataSize are written.
		if (this.Zip64Required)
		{
			this.WriteLittleEndian(writer, -1L, 4);
		}
		else
		{
			this.WriteLittleEndian(writer, dataSize, 4);
		}

		// Skips the old counts, size and offset (12 bytes) and copies the comment length and
		// comment through to the end.
		this.ArchiveStream.Skip(12);
		this.CopyBytes(this.ArchiveStream, writer, -1L, null);
		writer.Close();
		this.ArchiveStream.Flush();
		EntryInfo target = new EntryInfo(this.ArchivePath);
		if (!target.c())
		{
			throw new IOException("Unable to overwrite file " + this.ArchivePath + ".");
		}

		// The stream is reopened on the replaced file and the directory read again, so Entries and
		// offsets match the new layout.
		this.ReplaceFile(tempFile, target, progress.GetWriteToFile());
		this.ArchiveStream = new StreamAdapter(target, "r");
		this.ReadCentralDirectory();
	}

	// Rewrites the archive, recompressing the entries marked true from the given items.
	public void Update(bool[] replace, ObjectList items, ZipArchive archive)
	{
		if (!this.ArchiveStream.IsFileBacked())
		{
			throw new IOException("Delete is not currently supported for in-memory archives.");
		}

		EntryInfo tempFile = EntryInfo.i("ipwz", "tmp");
		ArchiveWriter writer = new ArchiveWriter(tempFile);
		this.ArchiveStream.Seek(0L);
		// Same two-pass layout as DeleteEntries, but entries marked true are skipped in the source
		// and rewritten from items at the current output position, and the new directory headers
		// are all written from the entry objects.
		long[] newOffsets = new long[this.Entries.Length];
		long dataSize = 0L;
		// Counts kept and replaced entries alike, so it ends equal to Entries.Length.
		int entryCount = 0;
		for (int i = 0; i < this.Entries.Length; i++)
		{
			long entrySize;
			if (i == this.Entries.Length - 1)
			{
				entrySize = this.CentralDirectoryOffset - this.Entries[i].Ei();
			}
			else
			{
				entrySize = this.Entries[i + 1].Ei() - this.Entries[i].Ei();
			}

			if (!replace[i])
			{
				entryCount++;
				this.CopyBytes(this.ArchiveStream, writer, entrySize, archive);
				if (archive.ThrowUnspecifiedError())
				{
					writer.Close();
					tempFile.c();
					return;
				}

				newOffsets[i] = dataSize;
				dataSize += entrySize;
			}
			else
			{
				entryCount++;
				long toSkip = entrySize;
				int maxSkip = 1000000000;
				while (toSkip > (long)maxSkip)
				{
					this.ArchiveStream.Skip(maxSkip);
					toSkip -= (long)maxSkip;
				}

				this.ArchiveStream.Skip((int)toSkip);
				ZipWriterFacade entryWriter = new ZipWriterFacade(writer, archive.CreateCompressor(), this.NameEncoding);
				entryWriter.SetCommitOnDispose(false);
				// Zip64 is forced when the archive's total size passes the threshold or it holds
				// 65534 or more entries.
				if (archive.TotalSize > ZipConstants.Zip64ThresholdBytes)
				{
					entryWriter.SetZip64(true);
				}

				if (archive.Entries.t() >= 65534)
				{
					entryWriter.SetZip64(true);
				}

				// The new entry for index i is built from item i, so items must line up index for
				// index with Entries.
				object written = archive.T(((TarEntry)items.G(i)).GetName(), ((TarEntry)items.G(i)).GetEntryPath(), ((TarEntry)items.G(i)).GetEntryType(), ((TarEntry)items.G(i)).GetOwnerName(), ((TarEntry)items.G(i)).GetContentStream(), DosTimeConverter.d(((TarEntry)items.G(i)).GetFileSize()), entryWriter, ((TarEntry)items.G(i)).GetKind(), ((TarEntry)items.G(i)).GetPrefix(), ((TarEntry)items.G(i)).IsFileEntry(), ((TarEntry)items.G(i)).GetUserId(), ((TarEntry)items.G(i)).GetExtraData());
				((TarEntry)archive.Entries.G(i)).SetLastModified(((ArchiveEntry)written).t());
				// The written entry is stored and its space added to dataSize only when the
				// operation is not Done.
				if (!((ArchiveOperation)archive).Done)
				{
					this.Entries[i] = (ArchiveEntry)written;
					newOffsets[i] = dataSize;
					dataSize += ((ArchiveEntry)written).p();
					// Local header size: 30 fixed bytes plus the encoded name and extra field,
					// plus 20 for encrypted entries.
					dataSize += (long)(30 + this.EncodeName(this.Entries[i].GetName()).Length + this.Entries[i].Ex().Length + (this.Entries[i].IsEncrypted() ? 20 : 0));
					dataSize += ((ArchiveEntry)written).Ei();
					dataSize += ((ArchiveEntry)written).EV();
				}
			}
		}

		int centralSize = 0;
		// The source stream is now at the old directory start, since every entry span was
		// consumed.
		for (int i = 0; i < this.Entries.Length; i++)
		{
			ArchiveEntry entry = this.Entries[i];
			int zip64Length = 0;
			int method = entry.i();
			// Fields go in ZIP header order; the same version value is written for both
			// version-made-by and version-needed.
			this.WriteInt32(33639248, writer);
			this.WriteInt16(entry.Eu(), writer);
			this.WriteInt16(entry.Eu(), writer);
			this.WriteInt16(this.GetGeneralPurposeFlags(entry), writer);
			this.WriteInt16((int)((short)method), writer);
			this.WriteInt32(entry.GetDosTime(), writer);
			// The CRC fits in 32 bits, so the int cast writes its bits unchanged.
			this.WriteInt32((int)entry.t(), writer);
			long compressedSize = entry.p();
			if (compressedSize > ZipConstants.MaxZip32Size)
			{
				this.WriteInt32(-1, writer);
				zip64Length += 8;
			}
			else
			{
				this.WriteInt32((int)compressedSize, writer);
			}

			long size = entry.c();
			if (size > ZipConstants.MaxZip32Size)
			{
				this.WriteInt32(-1, writer);
				zip64Length += 8;
			}
			else
			{
				this.WriteInt32((int)size, writer);
			}

			if (newOffsets[i] > ZipConstants.MaxZip32Size)
			{
				zip64Length += 8;
			}

			if (zip64Length > 0)
			{
				zip64Length += 4;
			}

			byte[] name = this.EncodeName(entry.GetName());
			this.WriteInt16(name.Length, writer);
			byte[] extra = entry.Ex();
			this.WriteInt16(extra.Length + zip64Length, writer);
			byte[] comment = this.EncodeName(entry.Eg());
			this.WriteInt16(comment.Length, writer);
			// Disk start is written as 0; the internal attribute is 1 or 0 from Et().
			this.WriteInt16(0, writer);
			this.WriteInt16(entry.Et() ? 1 : 0, writer);
			if (Matcher.R(entry.GetName(), "/", 382, 331) && (entry.ES() & 16) == 0)
			{
				throw new IOException("Mismatch in directory attribute.");
			}

			this.WriteInt32(entry.ES(), writer);
			if (newOffsets[i] > ZipConstants.MaxZip32Size)
			{
				this.WriteInt32(-1, writer);
			}
			else
			{
				this.WriteInt32((int)newOffsets[i], writer);
			}

			writer.WriteBytes(name, 0, name.Length);
			// The old header is not copied; its lengths are read only to move the source past it,
			// so after the loop the trailing records come next.
			long headerStart = this.ArchiveStream.GetPosition();
			this.ArchiveStream.Seek(headerStart + 28L);
			int nameLength = this.ReadUInt16();
			this.ArchiveStream.Seek(headerStart + 32L);
			int commentLength = this.ReadUInt16();
			this.ArchiveStream.Seek(headerStart + 30L);
			int extraLength = this.ReadUInt16();
			this.ArchiveStream.Seek(headerStart + 42L);
			this.ArchiveStream.Skip(4);
			this.ArchiveStream.Skip(nameLength);
			if (zip64Length > 0)
			{
				this.WriteLittleEndian(writer, 1L, 2);
				this.WriteLittleEndian(writer, (long)(zip64Length - 4), 2);
				if (this.Entries[i].c() > ZipConstants.MaxZip32Size)
				{
					this.WriteLittleEndian(writer, this.Entries[i].c(), 8);
				}

				if (this.Entries[i].p() > ZipConstants.MaxZip32Size)
				{
					this.WriteLittleEndian(writer, this.Entries[i].p(), 8);
				}

				if (newOffsets[i] > ZipConstants.MaxZip32Size)
				{
					this.WriteLittleEndian(writer, newOffsets[i], 8);
				}
			}

			writer.Write(this.Entries[i].Ex());
			this.ArchiveStream.Skip(extraLength);
			this.ArchiveStream.Skip(commentLength);
			writer.WriteBytes(comment, 0, comment.Length);
			centralSize += 46 + name.Length + comment.Length + this.Entries[i].Ex().Length + zip64Length;
		}

		// The trailing records are patched the same way as in DeleteEntries.
		if (this.Zip64Required)
		{
			this.CopyBytes(this.ArchiveStream, writer, 24L, null);
			this.WriteLittleEndian(writer, (long)entryCount, 8);
			this.WriteLittleEndian(writer, (long)entryCount, 8);
			this.WriteLittleEndian(writer, (long)centralSize, 8);
			this.WriteLittleEndian(writer, dataSize, 8);
			this.ArchiveStream.Skip(32);
			this.CopyBytes(this.ArchiveStream, writer, 8L, null);
			this.WriteLittleEndian(writer, dataSize + (long)centralSize, 8);
			this.ArchiveStream.Skip(8);
			this.CopyBytes(this.ArchiveStream, writer, 4L, null);
		}

		this.CopyBytes(this.ArchiveStream, writer, 8L, null);
		int recordCount = entryCount;
		if (recordCount > 65534)
		{
			recordCount = 65535;
		}

		for (int i = 0; i < 2; i++)
		{
			this.WriteLittleEndian(writer, (long)recordCount, 2);
		}

		this.WriteLittleEndian(writer, (long)centralSize, 4);
		if (this.Zip64Required)
		{
			this.WriteLittleEndian(writer, -1L, 4);
		}
		else
		{
			this.WriteLittleEndian(writer, dataSize, 4);
		}

		this.ArchiveStream.Skip(12);
		this.CopyBytes(this.ArchiveStream, writer, -1L, null);
		writer.Close();
		this.ArchiveStream.Flush();
		EntryInfo target = new EntryInfo(this.ArchivePath);
		if (!target.c())
		{
			throw new IOException("Unable to overwrite file " + this.ArchivePath + ".");
		}

		this.ReplaceFile(tempFile, target, archive.GetWriteToFile());
		this.ArchiveStream = new StreamAdapter(target, "r");
		this.ReadCentralDirectory();
	}

	// Moves a temporary file over an existing file.
	private void ReplaceFile(EntryInfo source, EntryInfo target, bool copy)
	{
		if (copy)
		{
			FileHelper.L(source.Z(), target.Z(), true, 291, 332);
			FileSystemHelper.F(source.Z(), 212, 139);
		}
		else
		{
			source.i(target);
		}
	}

	private int GetGeneralPurposeFlags(ArchiveEntry entry)
	{
		// -1 means no stored flags; then only bit 0 is derived, set when the entry is encrypted.
		if (entry.Ek() != -1)
		{
			return entry.Ek();
		}

		int flags = 0;
		if (entry.b())
		{
			flags |= 1;
		}

		return flags;
	}

	// Writes an int as 2 bytes, little-endian.
	protected internal void WriteInt16(int value, ArchiveWriter writer)
	{
		// Low byte first; the byte casts drop the higher bits.
		writer.Write((int)((byte)value));
		writer.Write((int)((byte)(value >> 8)));
	}

	// Writes an int as 4 bytes, little-endian.
	protected internal void WriteInt32(int value, ArchiveWriter writer)
	{
		this.WriteInt16(value, writer);
		// The upper half is shifted down and written the same way; -1 yields four 0xFF bytes.
		this.WriteInt16(value >> 16, writer);
	}

	protected internal void WriteInt64(long value, ArchiveWriter writer)
	{
		// Low 32 bits first, then the high 32.
		this.WriteInt32((int)value, writer);
		this.WriteInt32((int)(value >> 32), writer);
	}

	// Converts a name to bytes in the archive's name encoding.
	private byte[] EncodeName(string name)
	{
		byte[] result;
		try
		{
			if (S3FileService.S3Location.StringEquals(this.NameEncoding, string.Empty, 992, 922))
			{
				result = CertificateCodec.EncodeDefaultBytes(name);
			}
			else
			{
				result = CertificateCodec.EncodeWithEncodingName(name, this.NameEncoding);
			}
		}
		catch (ArchiveException)
		{
			// Encoder failures come out as IOException naming the encoding.
			throw new IOException("Invalid encoding " + this.NameEncoding + ".");
		}

		return result;
	}

	// Returns a data stream for an archive entry.
	public StreamAdapter2 OpenEntry(int index)
	{
		// Close sets Entries to null, so a read after Close fails here with code 199.
		if (this.Entries == null)
		{
			throw new ArchiveException(199, "Zip file has closed");
		}

		ArchiveEntry entry = this.GetEntry(index);
		// The local header is checked first, and the check also yields where the entry's data
		// begins.
		long dataStart = this.VerifyLocalHeader(entry, index);
		int method = entry.k();
		// The segment starts at the data and spans the compressed size; decryption and decoding
		// are stacked on top of it.
		StreamAdapter2 source = new SegmentStream(this.ArchiveStream, dataStart, entry.p());
		// One decryption stream is chosen: AES when J() is true, else EncryptedStream when Z() is
		// true, else DecryptingStream, which also takes the CRC and DOS time.
		if (entry.b())
		{
			if (this.Password.Length == 0)
			{
				throw new ArchiveException(105, "A password is required, but was not supplied.");
			}

			if (entry.J())
			{
				source = new AesDecryptStream(source, this.Password, entry.Ew(), entry.p(), this.CryptoContext);
			}
			else if (entry.Z())
			{
				source = new EncryptedStream(source, this.Password, entry.p());
			}
			else
			{
				source = new DecryptingStream(source, this.Password, entry.t(), entry.GetDosTime());
			}
		}

		// The flag given to each decoder is the negation of f().
		bool verify = !entry.f();
		object decoder;
		// Methods 0 and 8 are the ZIP format's stored and deflate; 9, 98 and 12 each get their own
		// decoder, and any other number throws with code 199.
		if (method == 0)
		{
			decoder = new CrcCheckStream(source, (int)(entry.t() & 4294967295L), verify);
		}
		else if (method == 8)
		{
			decoder = new DecompressionInputStream(source, new Inflater(), 4096, (int)(entry.t() & 4294967295L), verify);
		}
		else if (method == 9)
		{
			decoder = new DecompressionInputStream(source, (Inflater)new Deflate64Inflater(), 4096, (int)(entry.t() & 4294967295L), verify);
		}
		else if (method == 98)
		{
			decoder = new DecompressionInputStream(source, (Inflater)new CharAccessor(entry.p()), 4096, (int)(entry.t() & 4294967295L), verify);
		}
		else if (method == 12)
		{
			decoder = new Certificate(source, new StoredInflater(), 4096, (int)(entry.t() & 4294967295L), verify);
		}
		else
		{
			throw new ArchiveException(199, "Unsupported compression method");
		}

		return (StreamAdapter2)decoder;
	}

	// Closes the archive.
	public virtual void Close()
	{
		// Inside a session the stream was already flushed by BeginSession, so the flush is
		// skipped; Entries is dropped either way.
		if (!this.state.IsDirty)
		{
			this.ArchiveStream.Flush();
		}

		this.Entries = null;
	}

	// Releases the backing stream so that others can work on the file.
	public void BeginSession()
	{
		// Flushes, marks the session and records the file timestamp, so Reopen and IsModified can
		// detect later changes to the file.
		this.ArchiveStream.Flush();
		ZipArchive2 archive = this;
		bool isDirty = true;
		archive.state.IsDirty = isDirty;
		if (this.ArchiveStream.IsFileBacked())
		{
			this.lastModified = new EntryInfo(this.ArchivePath).k();
		}
	}

	public void EndSession()
	{
		// Ending a session only clears the flag; outside a session it flushes instead.
		if (this.state.IsDirty)
		{
			ZipArchive2 archive = this;
			bool isDirty = false;
			archive.state.IsDirty = isDirty;
		}
		else
		{
			this.ArchiveStream.Flush();
		}

		// Resetting to 0 makes a later Reopen or IsModified compare against 0.
		this.lastModified = 0L;
	}

	// Reopens the backing file and rereads the archive if it has changed.
	public void Reopen()
	{
		if (!this.ArchiveStream.IsFileBacked())
		{
			return;
		}

		ZipArchive2 archive = this;
		bool isDirty = false;
		archive.state.IsDirty = isDirty;
		// A new read-only stream is opened each time, whether or not the file changed.
		object file = new EntryInfo(this.ArchivePath);
		this.ArchiveStream = new StreamAdapter(file as EntryInfo, "r");
		// The directory is read again only if the timestamp differs from the one BeginSession
		// saved.
		if (this.lastModified != new EntryInfo(this.ArchivePath).k())
		{
			this.Entries = null;
			try
			{
				this.ReadCentralDirectory();
			}
			catch (IOException)
			{
				// A failed parse flushes the new stream before the exception propagates; Entries
				// stays null, so OpenEntry then fails.
				this.ArchiveStream.Flush();
				throw;
			}
		}
	}

	// Tells whether the backing file has changed since the session began.
	public bool IsModified()
	{
		if (!this.ArchiveStream.IsFileBacked())
		{
			return false;
		}

		// In-memory archives never report a change; file-backed ones compare timestamps.
		return this.lastModified != new EntryInfo(this.ArchivePath).k();
	}
}

}
