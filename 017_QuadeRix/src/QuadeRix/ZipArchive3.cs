/*
 * Parses a ZIP archive from a file, a byte array or a stream. It finds the
 * end-of-central-directory record, follows the Zip64 records when 32-bit fields are saturated, and
 * builds one ZipEntry per central directory header. OpenEntry then checks an entry's local header
 * and stacks range, decryption and decompression streams over the shared Reader. RemoveEntries and
 * UpdateEntries copy entry data to a temporary file, write a new central directory and end records
 * with new offsets, replace the original file and parse it again. Reader position, the ExtraData
 * scratch field and the chunk copy buffer are shared by these methods, and Detach stores a
 * snapshot in chunk.Offset that Reload and HasChanged compare against.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using MelmeTro;
using MelmeTro.DatabaseOps;


namespace QuadeRix
{
    internal class ZipArchive3 {

		/// <summary>
		/// Flag indicating whether this archive supports Zip64 extensions. 
		/// </summary>
		protected internal bool UseZip64 = false;
		/// <summary>
		/// Absolute offset of the first central directory header, taken from the end record or the
		/// Zip64 end record. RemoveEntries and UpdateEntries also use it as the end of the last
		/// entry's data.
		/// </summary>
		internal long CentralDirectoryOffset;

		/// <summary>
		/// When true, ReadZip64Directory accepts a disk count other than 1 and a version-needed
		/// value above 45 instead of throwing.
		/// </summary>
		private bool tolerant=false;
		/// <summary>
		/// Created when the first AES entry is parsed, then handed to each AesDecryptStream2 this
		/// archive opens.
		/// </summary>
		internal CryptoSessionKeys Encryption = null;
		/// <summary>
		/// Indexed by position in the central directory; Close sets it to null, which makes
		/// OpenEntry throw.
		/// </summary>
		internal ZipEntry[] Entries;
		/// <summary>
		/// Every header parser moves this reader's position, so each method seeks explicitly before
		/// reading its fields.
		/// </summary>
		internal DataStream Reader;
		/// <summary>
		/// EncodingName selects how names and comments are decoded and encoded: exactly "UTF-8"
		/// uses the default codec, and any other value is passed by name. FileName stays empty for
		/// array and stream archives.
		/// </summary>
		internal String EncodingName = "", Comment = "", FileName = "";
		/// <summary>
		/// OpenEntry reads this array when it opens an encrypted entry, and an empty array makes it
		/// throw.
		/// </summary>
		protected internal byte[] Password = new byte[0];
		/// <summary>
		/// Stays -1 until ReadCentralDirectory sets it; it then sizes Entries.
		/// </summary>
		public int EntryCount = -1;
		/// <summary>
		/// Receives reports from ReportError and can turn a failure into a continuation by changing
		/// the retry flag.
		/// </summary>
		private IArrayWriter errorHandler;
		/// <summary>
		/// Scratch buffer shared by FindExtraField, TakeZip64ExtraField and the Zip64 parsers. It
		/// holds whichever extra block was processed last, minus any Zip64 record that was removed.
		/// </summary>
		internal byte[] ExtraData = null;
		/// <summary>
		/// Set by Detach; while it is true, Close does not flush the reader.
		/// </summary>
		private bool detached = false;
		/// <summary>
		/// Its Data array is the reusable 2000-byte buffer for CopyBytes, and its Offset holds the
		/// file's Ra value taken in Detach for later comparison.
		/// </summary>
		private S3ConfigKeys.ChunkInfo chunk = new S3ConfigKeys.ChunkInfo();

		/// <summary>
		/// 32-bit ZIP fields saturate at this value, and a file longer than it is treated as Zip64
		/// before parsing starts.
		/// </summary>
		internal static long Zip64Limit = 0xffffffffL;

		public virtual void SetPassword(byte[] password)
		{
			Password = password;
		}

		/// <summary>
		/// Base constructor used by the others. It only stores the handler, so Entries stays null
		/// until a parsing constructor runs ReadCentralDirectory.
		/// </summary>
		public ZipArchive3(IArrayWriter handler)
		{
			errorHandler = handler;
		}


		/// <summary>
		/// Opens a Zip file with the given name for reading.
		/// </summary>
		/// <exception cref="IOException">An i/o error occurs.
		/// </exception>
		public ZipArchive3(String name, String encoding, IArrayWriter handler, bool tolerantMode) : this(handler)
		{
			tolerant = tolerantMode;
			EncodingName = encoding;
			FileName = name;
			FileInfoWrapper file = new FileInfoWrapper(name);

			// If R of the file exceeds Zip64Limit, UseZip64 is switched on first, so every entry
			// goes through ApplyZip64Extra.
			if (file.R > Zip64Limit)
			{
				UseZip64 = true;
			}
			Reader = new DataStream(file, "r");

			// A parse failure flushes the reader before the exception is rethrown; the array and
			// stream constructors have no such step.
			try
			{
				ReadCentralDirectory();
			}
			catch (Exception)
			{
				Reader.Flush();
				throw;
			}
		}

		/// <summary>
		/// Opens a Zip archive held in memory for reading.
		/// </summary>
		/// <param name="buffer">The archive data.</param>
		/// <param name="encoding">The encoding to use for strings.</param>
		/// <exception cref="ProtocolException">The archive is invalid. 
		/// </exception>
		/// <exception cref="IOException">An i/o error occurs.
		/// </exception>
		public ZipArchive3(byte[] buffer, String encoding, IArrayWriter handler, bool tolerantMode) : this(handler)
		{
			tolerant = tolerantMode;
			EncodingName = encoding;
			FileName = "";
			Reader = new DataStream(buffer);
			ReadCentralDirectory();
		}

		/// <summary>
		/// Class constructor opens the input stream at the beginning of the file
		/// and parses the entire ZIP archive. 
		/// </summary>
		/// <exception cref="System.IO.IOException">An i/o error occurs.</exception>
		/// <exception cref="ProtocolException">The archive is invalid. 
		/// </exception>
		public ZipArchive3(InputStream baseStream, String encoding, IArrayWriter handler, bool tolerantMode) : this(handler)
		{
			tolerant = tolerantMode;
			this.EncodingName = encoding;
			this.FileName = "";
			this.Reader = new DataStream(baseStream);
			this.ReadCentralDirectory();
		}

		/// <summary>
		/// Reads a little-endian value of the given length in a byte buffer,
		/// and returns it as a interger value. 
		/// </summary>
		/// <param name="data">The byte buffer.</param>
		/// <param name="start">The starting offset in the buffer.</param>
		/// <param name="length">The number of bytes to read.</param>
		/// <returns>An integer value corresponding to the input bytes.</returns>
		private static long ParseLittleEndian(byte[] data, int start, int length)
		{
			if (start > data.Length - (length - 1))
			{
				throw new IOException("Internal out of bounds error in ParseLeShort.");
			}
			// Bytes are taken from the highest index down, and each step shifts the earlier result
			// left. For {0x34, 0x12} with length 2, the loop gives 0x12 and then 0x1234, so the
			// first byte ends up lowest.
			long val = 0;
			int ctr = (length - 1);
			while (ctr >= 0)
			{
				val = val << 8 | ((long)data[start + (ctr)] & 0xFF);
				ctr--;
			}
			return val;
		}

		/// <summary>
		/// Reads a two-byte little-endian value in a byte buffer,
		/// and returns it as a interger value. 
		/// </summary>
		/// <param name="data">The byte buffer.</param>
		/// <param name="start">The starting offset in the buffer.</param>
		/// <returns>An integer value corresponding to the input bytes.</returns>
		public static int ReadUInt16(byte[] data, int start)
		{
			int val = (int)ParseLittleEndian(data,start,2);
			return val;
		}

		/// <summary>
		/// Reads a four-byte little-endian value in a byte buffer,
		/// and returns it as a interger value. 
		/// </summary>
		/// <param name="data">The byte buffer.</param>
		/// <param name="start">The starting offset in the buffer.</param>
		/// <returns>An integer value corresponding to the input bytes.</returns>
		public static int ReadInt32(byte[] data, int start)
		{
			// Casting a four-byte value to int makes values of 0x80000000 and above negative, so
			// callers that need unsigned values must mask with 0xffffffff.
			int val = (int)ParseLittleEndian(data, start, 4);
			return val;
		}

		/// <summary>
		/// Reads an eight-byte little-endian value in a byte buffer,
		/// and returns it as a interger value. 
		/// </summary>
		/// <param name="data">The byte buffer.</param>
		/// <param name="start">The starting offset in the buffer.</param>
		/// <returns>An integer value corresponding to the input bytes.</returns>
		public static long ReadInt64(byte[] data, int start)
		{
			// All eight bytes fit the long; a top byte of 0x80 or more gives a negative result.
			long val = ParseLittleEndian(data, start, 8);
			return val;
		}

		/// <summary>
		/// Returns one unsigned byte read from the input stream.
		/// </summary>
		/// <returns>byte read from the input stream.</returns>
		internal int ReadUnsignedByte()
		{
			int ch = Reader.ReadUnsignedByte() & 0xFF;
			return (ch);
		}

		/// <summary>
		/// Reads an unsigned short in little-endian byte order from the input stream.
		/// </summary>
		/// <returns>Unsigned short value in little-endian byte order read from the input stream.</returns>
		internal int ReadShort()
		{
			int b0 = ReadUnsignedByte();
			int b1 = ReadUnsignedByte();
			// The low byte comes first and the result lies in 0..65535. For example, bytes 0x50,
			// 0x4B give 0x4B50.
			return (b0 | b1 << 8);
		}

		/// <summary>
		/// Reads an int in little-endian byte order from the input stream.
		/// </summary>
		/// <returns>Int value in little-endian byte order read from the input stream.</returns>
		internal int ReadInt()
		{
			// Each half is 0..65535, and widening to long before the shift keeps the high half
			// intact. The final int cast makes values with the top bit set negative, which is why
			// callers mask with 0xffffffff.
			long b0 = ReadShort();
			long b1 = ReadShort();
			int val = (int)(b0 | b1 << 16);
			return val;
		}

		/// <summary>
		/// Reads a long in little-endian byte order from the input stream.
		/// </summary>
		/// <returns>Long value in little-endian byte order read from the input stream.</returns>
		internal long ReadLongValue()
		{
			// Masking each half back to 0..0xffffffff stops sign extension of the low int from
			// filling the high 32 bits.
			long l0 = ReadInt() & (long)((ulong)0xffffffffL);
			long l1 = ReadInt() & (long)((ulong)0xffffffffL);
			long val = l0 | l1 << 32;
			return val;
		}

		/// <summary>
		/// Internal method to get a string from the input stream.
		/// </summary>
		/// <param name="length">Length of the string to be retrieved.</param>
		/// <returns>A String retrieved from the input stream.</returns>
		internal string ReadName(int length)
		{
			// Decodes the next length bytes and leaves the reader just past them;
			// ReadCentralDirectory relies on this to reach the following field.
			byte[] buffer = new Byte[length];
			Reader.Read(buffer, 0, buffer.Length);
			return EncodingName == "UTF-8" ? DataCodec.DecodeDefault(buffer) : DataCodec.DecodeWithEncodingName(buffer, EncodingName) ;
		}

		internal void ReadZip64Directory(long end)
		{
			// Searches backward for the Zip64 locator, starting 20 bytes (the locator's fixed
			// size) before the ordinary end record and moving down one byte per try. The +1
			// cancels the decrement made before the first check.
			long tpos = end - 20L + 1;
			do
			{
				tpos--;
				// The search fails once the position drops below zero or moves more than 65557
				// bytes from the end, the same window ReadCentralDirectory uses.
				if (tpos < 0 || Reader.Length - tpos > 65557L)
				{
					throw new ProtocolException(101, "The central directory was not found.");
				}
				Reader.SetPosition(tpos);
			}
			while (ReadInt() != 117853008);
			// After the signature come the disk holding the Zip64 end record (which must be 0),
			// that record's absolute offset, and then the total disk count.
			if (ReadInt() != 0)
			{
				throw new ProtocolException(101, "Archives spanning multiple disks are not supported.");
			}
			long start = ReadLongValue();
			if (!tolerant && ReadInt() != 1)
			{
				throw new ProtocolException(101, "Archives spanning multiple disks are not supported.");
			}
			// Jumps to the Zip64 end record at the offset the locator gave and checks its
			// signature.
			Reader.SetPosition(start);
			int signature = ReadInt();
			if (signature != 0x06064B50)
			{
				throw new ProtocolException(101, "The Zip64 central directory was not found.");
			}
			// Skips the record size and version-made-by fields.
			ReadLongValue();
			ReadShort();
			int versionNeeded = ReadShort();
			if (!tolerant && versionNeeded > 45)
			{
				throw new ProtocolException(101, "The archive was created using an unsupported version of Zip.");
			}
			// Reads the two 4-byte disk-number fields as one 8-byte value, so it is nonzero if
			// either field is nonzero.
			long diskNumber = ReadLongValue();
			if (diskNumber != 0L)
			{
				throw new ProtocolException(101, "Archives spanning multiple disks are not supported.");
			}
			// Skips the per-disk entry count. Total entries, directory size (skipped) and
			// directory offset follow.
			ReadLongValue();
			long totalEntries = ReadLongValue();
			ReadLongValue();
			long directoryOffset = ReadLongValue();
			if (directoryOffset < 0L || directoryOffset > Reader.Length)
			{
				throw new ProtocolException(101, "The Zip64 central directory was not found.");
			}
			// Each central header is at least 46 bytes, so a count larger than fits between the
			// offset and the end is rejected; with Reader.Length 10000 and offset 9080, at most 20
			// entries pass. The int.MaxValue limit keeps the cast below in range.
			if (totalEntries < 0L || totalEntries > int.MaxValue || totalEntries > (Reader.Length - directoryOffset) / 46L)
			{
				throw new ProtocolException(101, "Invalid entry count in the Zip64 central directory.");
			}
			EntryCount = (int)totalEntries;
			CentralDirectoryOffset = directoryOffset;
		}


        /// <summary>
        /// Looks up extra field id 1 (the Zip64 record) in ExtraData and returns its data, or an
        /// empty array when it is absent. When found, the record is removed from ExtraData.
        /// </summary>
        private byte[] TakeZip64ExtraField()
        {
            return FindExtraField(ExtraData, 1, true);
        }

        /// <summary>
        /// Walks h as a sequence of records, each a 2-byte id, a 2-byte size and that many data
        /// bytes. It returns the data of the first record with a matching id, or an empty array
        /// when none matches or h is empty. For a 28-byte h holding id 1 with 16 bytes and then id
        /// 10 with 4 bytes, looking up id 10 jumps s from 0 to 20 and returns bytes 24..27.
        /// </summary>
        private byte[] FindExtraField(byte[] h, int id, bool remove)
        {
            byte[] result;
            if (h.Length == 0) {
                result = new byte[0];
            } else {
                // A non-empty block shorter than one record header is malformed.
                if (h.Length < 4) {
                    throw new ProtocolException (101, "Invalid format for extra data.");
                }
                int s = 0;
                while (true) {
                    // Landing exactly on the end means every record was well formed and none
                    // matched.
                    bool flag = s == h.Length;
                    if (flag) {
                        result = new byte[0];
                        break;
                    }
                    // A jump past the end, caused by a size larger than the bytes remaining, fails
                    // this test and throws.
                    flag = h.Length >= s + 4;
                    if (!flag) {
                        throw new ProtocolException (101, "Invalid format for extra data.");
                    }
                    int fieldId = ReadUInt16(h, s);
                    int fieldSize = ReadUInt16(h, s + 2);
                    flag = fieldId != id;
                    if (flag) {
                        s += 4 + fieldSize;
                    } else {
                        byte[] array = new byte[fieldSize];
                        // The matching record's data must lie entirely inside h.
                        flag = s + 4 + fieldSize <= h.Length;
                        if (!flag) {
                            throw new ProtocolException (101, "Unexpected end to extra data.");
                        }
                        ArrayUtil.A(h, s + 4, array, 0, array.Length);
                        // When remove is set, ExtraData is rebuilt from the bytes before the
                        // record and the bytes after it, whichever array was passed as h. In the
                        // example above, removing id 1 leaves an 8-byte ExtraData holding only the
                        // id 10 record.
                        flag = remove;
                        if (flag) {
                            ExtraData = new byte[h.Length - (array.Length + 4)];
                            ArrayUtil.A(h, 0, ExtraData, 0, s);
                            ArrayUtil.A(h, s + 4 + array.Length, ExtraData, s, ExtraData.Length - s);
                        }
                        result = array;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the Zip64 record from the entry's extra data and fills in each field the central
        /// directory saturated at 0xFFFFFFFF. It reads 8-byte values in ZIP order: GetTicks
        /// (uncompressed size), then GetLocalOffset (compressed size), then GetUncompressedSize
        /// (local header offset). Only saturated fields are present, so pos grows by 8 per
        /// saturated field; with only the compressed size saturated, the record must be exactly 8
        /// bytes, and any leftover bytes throw.
        /// </summary>
        private void ApplyZip64Extra(ZipEntry h)
        {
            ExtraData = h.GetExtraData();
            byte[] array = TakeZip64ExtraField();
            // Stores the extra data back without its Zip64 record, so the rewrite methods can emit
            // a fresh one.
            h.SetExtraData(ExtraData);
            bool flag = array.Length > 0;
            if (flag)
            {
                // A non-empty Zip64 record is what triggers SetEncrypted here.
                h.SetEncrypted(true);
            }
            int pos = 0;
            // If a field is saturated but the record is absent, ReadInt64 on the empty array
            // throws an IOException from ParseLittleEndian.
            flag = h.GetTicks() == 4294967295L;
            if (flag)
            {
                h.SetTicks(ReadInt64(array, pos));
                pos += 8;
            }
            flag = h.GetLocalOffset() == 4294967295L;
            if (flag)
            {
                h.SetLocalOffset(ReadInt64(array, pos));
                pos += 8;
            }
            flag = h.GetUncompressedSize() == 4294967295L;
            if (flag)
            {
                h.SetUncompressedSize(ReadInt64(array, pos));
                pos += 8;
            }
            flag = pos != array.Length;
            if (flag)
            {
                throw new ProtocolException(101, "Invalid Zip64 Extra Data Header. [" + pos + "]");
            }
        }

        /// <summary>
        /// Parses a local header's Zip64 record into a throwaway ZipEntry. The first 8 bytes go to
        /// SetTicks (uncompressed size), the next 8 to SetLocalOffset (compressed size), and the
        /// record must be exactly 16 bytes. Because it goes through TakeZip64ExtraField, ExtraData
        /// is left holding this local block minus the Zip64 record.
        /// </summary>
        private ZipEntry ParseLocalZip64Extra(byte[] h)
        {
            ZipEntry zipEntry = new ZipEntry("dummy");
            ExtraData = h;
            byte[] array = TakeZip64ExtraField();
            int pos = 0;
            zipEntry.SetTicks(ReadInt64(array, pos));
            pos += 8;
            zipEntry.SetLocalOffset(ReadInt64(array, pos));
            pos += 8;
            bool flag = pos != array.Length;
            if (flag)
            {
                throw new ProtocolException(101, "Invalid Zip64 Local Extra Data Header. [" + pos + "]");
            }
            return zipEntry;
        }

		/// <summary>
		/// Computes the offset of the central directory from the zip file's length. 
		/// It also parses the entire directory and creates ZipEntry objects for
		/// each entry contained within it. 
		/// </summary>
		/// <exception cref="ProtocolException">Central directory not found or the central 
		/// directory has been corrupted in some way. 
		/// </exception>
		/// <exception cref="IOException">An i/o error  occurs.
		/// </exception>
		internal void ReadCentralDirectory()
		{
			// The end record is at least 22 bytes, so the search starts at the latest possible
			// position and moves back one byte per try. 65557 is 22 plus the largest comment a
			// 16-bit length allows (65535). In a 1000-byte file with no archive comment, the first
			// position tried, 978, holds the record.
			long searchPos = Reader.Length - 22L;
			do
			{
				bool flag = searchPos >= 0L && Reader.Length - searchPos <= 65557L;
				if (!flag)
				{
					throw new ProtocolException(101, "The central directory was not found.");
				}
				// Post-decrement: the position tried is searchPos, and the next try is one byte
				// lower.
				Reader.SetPosition(searchPos--);
			}
			while (ReadInt() != 101010256);
			// ReadInt left the reader 4 bytes past the signature.
			long endRecord = Reader.GetPosition() - 4L;
			bool flag2 = ReadShort() != 0;
			if (flag2)
			{
				throw new ProtocolException(101, "Archives spanning multiple disks are not supported.");
			}
			// Fields are read at fixed offsets from the signature: total entries at +10, directory
			// offset at +16 and comment length at +20.
			Reader.SetPosition(endRecord + 10L);
			EntryCount = ReadShort();
			Reader.SetPosition(endRecord + 16L);
			CentralDirectoryOffset = (long)ReadInt() & (long)((ulong)0xffffffffL);
			// A saturated offset (0xFFFFFFFF) or entry count (65535) means the real values live in
			// the Zip64 records, which then overwrite EntryCount and CentralDirectoryOffset.
			flag2 = CentralDirectoryOffset != 4294967295L && EntryCount != 65535;
			if (!flag2)
			{
				UseZip64 = true;
				this.ReadZip64Directory(endRecord);
			}
			Reader.SetPosition(endRecord + 20L);
			int commentLength = ReadShort();
			flag2 = commentLength > 0;
			if (flag2)
			{
				this.Comment = this.ReadName(commentLength);
			}
			// Headers are read back to back. Each iteration ends on the next header because the
			// name, extra data and comment are read in their stored order.
			Reader.SetPosition(CentralDirectoryOffset);
			this.Entries = new ZipEntry[EntryCount];
			for (int i = 0; i < EntryCount; i++)
			{
				long headerStart = Reader.GetPosition();
				flag2 = ReadInt() != 0x02014B50;
				if (flag2)
				{
					throw new ProtocolException(101, "Wrong central directory signature.");
				}
				// Central header fields by offset from the signature: version needed at 6, flags
				// at 8, method at 10, DOS time at 12, CRC at 16, sizes at 20 and 24, and name,
				// extra and comment lengths at 28 to 32. Disk start and internal attributes are
				// skipped, external attributes sit at 38 and the local header offset at 42.
				Reader.SetPosition(headerStart + 6L);
				int versionNeeded = ReadShort();
				Reader.SetPosition(headerStart + 8L);
				int flags = ReadShort();
				// Bit 0 of the general purpose flags marks encryption.
				bool encrypted = (flags & 1) == 1;
				int method = ReadShort();
				int dosTime = ReadInt();
				int crc = ReadInt();
				long compressedSize = (long)ReadInt() & (long)((ulong)0xffffffffL);
				long uncompressedSize = (long)ReadInt() & (long)((ulong)0xffffffffL);
				int nameLength = ReadShort();
				int extraLength = ReadShort();
				int entryCommentLength = ReadShort();
				ReadShort();
				ReadShort();
				int externalAttributes = ReadInt();
				Reader.SetPosition(headerStart + 42L);
				long localOffset = (long)ReadInt() & (long)((ulong)0xffffffffL);
				// Any saturated 32-bit size or offset turns on UseZip64 for this entry and every
				// later one.
				flag2 = localOffset != 4294967295L && compressedSize != 4294967295L && uncompressedSize != 4294967295L;
				if (!flag2)
				{
					UseZip64 = true;
				}
				string str     = ReadName         (nameLength);
				ZipEntry  entry       = new  ZipEntry (        str         );
				// Method 99 is not stored through SetFileMode; the entry is marked through
				// SetAesState instead.
				flag2 = method != 99;
				if (flag2)
				{
					entry.SetFileMode(method);
                }
                else
                {
					entry.SetAesState(true);
				}
				// These setters hold values that differ from their names, and the rest of this
				// class reads them back the same way. SetSize gets the CRC, SetTicks the
				// uncompressed size, SetLocalOffset the compressed size and SetUncompressedSize
				// the local header offset. SetStreamed gets the encryption bit, SetKeyLength the
				// raw flags, SetCompressionLevel the version needed and SetFlags the external
				// attributes. Keep these pairings when changing either side.
				entry.SetSize(crc & (long)((ulong)0xffffffffL));
				entry.SetTicks(uncompressedSize);
				entry.SetLocalOffset(compressedSize);
				entry.SetDosTimeRaw(dosTime);
				entry.SetStreamed(encrypted);
				entry.SetKeyLength(flags);
				entry.SetCompressionLevel(versionNeeded);
				entry.SetFlags(externalAttributes);
				entry.SetFileIndex(i);
				entry.SetUncompressedSize(localOffset);
				flag2 = extraLength > 0;
				if (flag2)
				{
					// The extra block follows the name directly, so it is read at the current
					// position.
					byte[] array = new byte[extraLength];
					Reader.Read(array, 0, extraLength);
					entry.SetExtraData(array);
					flag2 = UseZip64;
					if (flag2)
					{
						// Runs only once UseZip64 is on, and replaces saturated values with their
						// 8-byte Zip64 forms.
						this.ApplyZip64Extra(entry);
					}
					// Flag bit 6 makes the code look for extra record id 23, which
					// ReadZipCryptoExtra parses. The search uses the original array, so the Zip64
					// removal above does not affect it.
					bool flag3 = (flags & 64) != 0;
					if (flag3)
					{						
						byte[] zipCryptoExtra = FindExtraField(array, 23, false);
						flag2 = zipCryptoExtra != null && zipCryptoExtra.Length > 0;
						if (flag2)
						{
							entry.ReadZipCryptoExtra(zipCryptoExtra);
						}
					}
					flag2 = entry.IsAesEncrypted();
					if (flag2)
					{
						// AES entries read extra record id 39169, and the shared Encryption object
						// is created on the first such entry.
						byte[] aesExtra = FindExtraField(array, 39169, false);
						entry.ReadAesExtra(aesExtra);
						flag2 = Encryption == null;
						if (flag2)
						{
							Encryption = new CryptoSessionKeys();
						}
					}
				}
				flag2 = entryCommentLength > 0;
				if (flag2)
				{
					// The comment follows the extra data, so reading it here leaves the reader at
					// the next header.
					entry.SetComment(ReadName(entryCommentLength));
				}
				this.Entries[i] = entry;
			}
		}

		/// <summary>
		/// Returns a Zipentry object representing the specified entry in the Zip file.
		/// </summary>
		/// <param name="entry">The entry of interest in the zip file.</param>
		/// <returns>ZipEntry of the specified entry in the Zip file.</returns>
		public ZipEntry GetEntry(int entry)
		{
            // An index outside 0..EntryCount-1 throws IndexOutOfRangeException, and after Close,
            // Entries is null.
            ZipEntry zipEntry = Entries[entry];
			return zipEntry;
		}

		/// <summary>
		/// Passes the message to the handler with a one-element array it may change; if that value
		/// is false afterward, the error is thrown. A call with retry true therefore continues
		/// unless the handler clears it, and a call with retry false throws unless the handler sets
		/// it.
		/// </summary>
		protected internal void ReportError(bool retry, ProtocolException error, int index)
		{
			bool[] toRetry = new[] { retry };
			errorHandler.WriteFile(error.GetErrorMessage(), 0, index, FileName, toRetry);
			bool flag2 = toRetry[0];
            if (!flag2)
            {
                throw error;
            }
        }

		/// <summary>
		/// Checks the integrity of the local header entry associated with the given ZipEntry.
		/// </summary>
		/// <param name="h">The ZipEntry.</param>
		/// <exception cref="Exception">The local header is corrupted.</exception>
		/// <exception cref="IOException">An i/o error occurs.</exception>
		private long CheckLocalHeader(ZipEntry h, int i)
		{
			// GetUncompressedSize holds the local header offset (see ReadCentralDirectory), so
			// this seeks to the entry's local header.
			long headerOffset = h.GetUncompressedSize();
			Reader.SetPosition(headerOffset);
			bool flag = ReadInt() != 0x04034B50;
			if (flag)
			{
				ReportError(false, new ProtocolException(101, "Wrong local header signature"), i);
			}
			// Local header fields by offset: flags at 6, method at 8, DOS time at 10, CRC at 14,
			// sizes at 18 and 22, name and extra lengths at 26 and 28, and the name at 30.
			Reader.SetPosition(headerOffset + 6L);
			int flags = ReadShort();
			// IsStreamed holds the central directory's encryption bit, which must agree with bit 0
			// here.
			flag = h.IsStreamed() != ((flags & 1) == 1);
			if (flag)
			{
				ReportError(false, new ProtocolException(101, "Encryption bit mismatch"), i);
			}
			// Compares GetVersionNeeded with the local header's method field.
			flag = h.GetVersionNeeded() != ReadShort();
			if (flag)
			{
				ReportError(false, new ProtocolException(101, "Compression method mismatch"), i);
			}
			long dosTime = ReadInt();
			// A zero local DOS time is not compared. A mismatch is reported with retry true, so by
			// default it does not stop the open.
			flag = dosTime != 0 && h.GetDosTime() != dosTime;
			if (flag)
			{
				ReportError(true, new ProtocolException(101, "Dos time mismatch"), i);
			}
			Reader.SetPosition(headerOffset + 26L);
			int nameLength = ReadShort();
			int extraLength = ReadShort();
			// Entry data starts after the 30-byte fixed header and the variable name and extra
			// fields. A header at 1000 with an 8-byte name and no extra data gives 1038.
			long dataOffset = headerOffset + 30L + nameLength + extraLength;
			long uncompressedSize = 0L;
			long compressedSize = 0L;
			// With bit 3 set, the CRC and sizes are in a trailing data descriptor, so the local
			// fields are not checked.
			flag = (flags & 8) == 8;
			if (flag)
			{
				return dataOffset;
			}
			Reader.SetPosition(headerOffset + 14L);
			// GetSize holds the CRC from the central directory.
			flag = h.GetSize() != (ReadInt() & 0xFFFFFFFFu);
			if (flag)
			{
				ReportError(false, new ProtocolException(101, "CRC mismatch"), i);
			}
			long compressedField = ReadInt() & (long)((ulong)0xffffffffL);
			long uncompressedField = ReadInt() & (long)((ulong)0xffffffffL);
			flag = compressedField != 4294967295L;
			if (flag)
			{
				compressedSize = compressedField;
			}
			flag = uncompressedField != 4294967295L;
			if (flag)
			{
				uncompressedSize = uncompressedField;
			}
			// If either local size is saturated, both real sizes are taken from the local Zip64
			// record.
			flag = compressedField == 4294967295L || uncompressedField == 4294967295L;
			if (flag)
			{
				Reader.SetPosition(headerOffset + 30L + nameLength);
				byte[] array = new byte[extraLength];
				for (int idx = 0; idx < extraLength; idx++)
				{
					array[idx] = Reader.ReadUnsignedByte();
				}
				ZipEntry local = this.ParseLocalZip64Extra(array);
				compressedSize = local.GetLocalOffset();
				uncompressedSize = local.GetTicks();
			}
			// Compared with the central directory values: GetTicks is the uncompressed size and
			// GetLocalOffset the compressed size.
			flag = uncompressedSize != h.GetTicks();
			if (flag)
			{
				ReportError(false, new ProtocolException(101, "Decompressed size mismatch in local header"), i);
			}
			flag = compressedSize != h.GetLocalOffset();
			if (flag)
			{
				ReportError(false, new ProtocolException(101, "Ccompressed size mismatch in local header"), i);
			}
			return dataOffset;
		}

		/// <summary>
		/// Writes the low p bytes of i, least significant first. With p = 4, i = -1 writes four
		/// 0xFF bytes; with p = 2, 0x1234 writes 0x34 and then 0x12.
		/// </summary>
		private void WriteLittleEndian(ArchiveWriter2 h, long i, int p)
		{
			for (int num = 0; num < p; num++)
			{
				h.uOW((int)(byte)((ulong)i >> 8 * num));
			}
		}

		/// <summary>
		/// Copies length bytes from source to target through the shared 2000-byte buffer; a
		/// negative length means copy until a read returns fewer bytes than asked. Length 4500
		/// copies 2000, 2000 and then 500. With length -1, toRead stays negative after each full
		/// read (-1, then -2001, and so on), so only a short read ends the loop.
		/// </summary>
		private void CopyBytes(DataStream source, ArchiveWriter2 target, long length, ArchiveComponent2 component)
		{
			bool readLength = chunk.Data == null;
			if (readLength)
			{
				chunk.Data = new byte[2000];
			}


			long toRead = length;
			long readCount = 0;
			while (toRead != 0L)
			{
				// When a component is given, cancellation is checked before each chunk and the
				// loop simply stops; callers check IsCancelled again themselves.
				readLength = component != null;
				if (readLength)
				{
					readLength = component.IsCancelled();
					if (readLength)
					{
						break;
					}
					component.uOh(0);
				}
				int chunkSize = (toRead <= -1 || toRead > 2000) ? 2000 : (int)toRead;
				readCount = source.Read(chunk.Data, 0, chunkSize);
				target.MV(chunk.Data, 0, (int)readCount);
				// A short read ends the copy even when a positive length has not been reached.
				toRead = ((readCount == chunkSize) ? (toRead - chunkSize) : 0L);
			}
		}

		/// <summary>
		/// Deletes an array of entries from this archive. Uses the standard algorithm 
		/// of deleting a zip archive where all entries after the first deleted entry 
		/// are moved down to fill the space that the deleted entry was taking up, and 
		/// then the new Central Directory is written out at the end of the file. 
		/// </summary>
		/// <param name="remove">boolean flags specifying which entries are to be deleted.</param>
		/// <exception cref="IOException">An i/o error occurs, or the archive is in-memory only.</exception>

		public void RemoveEntries(bool[] remove, ArchiveComponent2 component)
		{
			// A file-backed reader is required because the result replaces the file named by
			// FileName.
			bool flag = !Reader.HasRandomAccessFile();
			if (flag)
			{
				throw new IOException("Delete is not currently supported for in-memory archives.");
			}
			FileInfoWrapper tempFile = FileInfoWrapper.w("ipwz", "tmp");
			ArchiveWriter2 writer = new ArchiveWriter2(tempFile);
			// Copies or skips each entry's local header and data in central directory order,
			// starting at offset 0. Each length is the distance to the next entry's
			// GetUncompressedSize (its local header offset), so entries must be stored
			// contiguously in that order. Offsets 0, 500 and 1200 with the directory at 2000 give
			// lengths 500, 700 and 800. Removing the middle entry gives new offsets 0 and 500 and
			// a dataLength of 1300.
			Reader.SetPosition(0L);
			long[] newOffsets = new long[Entries.Length];
			long dataLength = 0L;
			int entryCount = 0;
			int index = 0;
			while (index < Entries.Length)
			{
				long entryLength = 0L;
                flag = index == Entries.Length - 1;
				if (flag)
				{
					entryLength = CentralDirectoryOffset - Entries[index].GetUncompressedSize();
				}
				else
				{
					entryLength = Entries[index + 1].GetUncompressedSize() - Entries[index].GetUncompressedSize();
				}
				flag = !remove[index];
				if (flag)
				{
					entryCount++;
					CopyBytes(Reader, writer, entryLength, component);
					// IsCancelled is called on component directly, so component must not be null
					// here. On cancel, aO is called on the writer and Rg on the temporary file,
					// and the original archive is not touched.
					flag = component.IsCancelled();
					if (flag)
					{
						writer.aO();
						tempFile.Rg();
						return;
					}
					newOffsets[index] = dataLength;
					dataLength += entryLength;
				}
				else
				{
					long remaining = entryLength;
					// Skip takes an int, so long gaps are skipped in steps of 10^9 bytes.
					int skipStep = 1000000000;
					while (remaining > skipStep)
					{
						Reader.Skip(skipStep);
						remaining -= skipStep;
					}
					Reader.Skip((int)remaining);
				}
				index++;
			}
			// The reader now sits at the old central directory. Kept headers are copied with their
			// new local header offsets, and headers of removed entries are skipped.
			int directoryLength = 0;
			index = 0;
			while (index < Entries.Length)
			{
				// Lengths are read by seeking, and the reader then returns to headerStart so the
				// copying below starts at the signature.
				long headerStart = Reader.GetPosition();
				Reader.SetPosition(headerStart + 28L);
				int nameLength = ReadShort();
				Reader.SetPosition(headerStart + 32L);
				int commentLength = ReadShort();
				Reader.SetPosition(headerStart + 30L);
				int extraLength = ReadShort();
				// Stored sizes: 0xFFFFFFFF marks a value kept in the Zip64 field.
				Reader.SetPosition(headerStart + 20L);
				long storedCompressed = ReadInt() & 0xFFFFFFFFL;
				long storedUncompressed = ReadInt() & 0xFFFFFFFFL;
				Reader.SetPosition(headerStart);
				flag = remove[index];
				if (flag)
				{
					Reader.Skip(46);
					Reader.Skip(nameLength + commentLength + extraLength);
				}
				else
				{
					int zip64Length = 0;
					// A Zip64 value is added for a size or offset that exceeds
					// ZipConstants2.MaxZip32Value, or for a size whose copied 32-bit field already
					// holds 0xFFFFFFFF. That field passes unchanged in the first 30 bytes, so it
					// still points readers to the Zip64 record. The 4-byte record header is
					// counted only when some value is present. These conditions must match the
					// writes below, or the written extra length would be wrong.
					flag = Entries[index].GetLocalOffset() > ZipConstants2.MaxZip32Value || storedCompressed == 0xFFFFFFFFL;
					if (flag)
					{
						zip64Length += 8;
					}
					flag = Entries[index].GetTicks() > ZipConstants2.MaxZip32Value || storedUncompressed == 0xFFFFFFFFL;
					if (flag)
					{
						zip64Length += 8;
					}
					flag = newOffsets[index] > ZipConstants2.MaxZip32Value;
					if (flag)
					{
						zip64Length += 8;
					}
					flag = zip64Length > 0;
					if (flag)
					{
						zip64Length += 4;
					}
					// Copies the header up to the extra length field, writes the new extra length
					// in its place, copies the comment length, disk start and both attribute
					// fields, then writes the new offset at 42.
					CopyBytes(Reader, writer, 30L, null);
					WriteLittleEndian(writer, zip64Length + Entries[index].GetExtraData().Length, 2);
					Reader.Skip(2);
					CopyBytes(Reader, writer, 10L, null);
					flag = newOffsets[index] > ZipConstants2.MaxZip32Value;
					if (flag)
					{
						// -1 written as 4 bytes is the 0xFFFFFFFF marker telling readers the
						// offset is in the Zip64 record.
						WriteLittleEndian(writer, -1L, 4);
					}
					else
					{
						WriteLittleEndian(writer, newOffsets[index], 4);
					}
					Reader.Skip(4);
					CopyBytes(Reader, writer, nameLength, null);
					flag = zip64Length > 0;
					if (flag)
					{
						// The Zip64 record (id 1) lists its values in ZIP order: uncompressed
						// size, compressed size, then local header offset.
						WriteLittleEndian(writer, 1L, 2);
						WriteLittleEndian(writer, zip64Length - 4, 2);
						flag = Entries[index].GetTicks() > ZipConstants2.MaxZip32Value || storedUncompressed == 0xFFFFFFFFL;
						if (flag)
						{
							WriteLittleEndian(writer, Entries[index].GetTicks(), 8);
						}
						flag = Entries[index].GetLocalOffset() > ZipConstants2.MaxZip32Value || storedCompressed == 0xFFFFFFFFL;
						if (flag)
						{
							WriteLittleEndian(writer, Entries[index].GetLocalOffset(), 8);
						}
						flag = newOffsets[index] > ZipConstants2.MaxZip32Value;
						if (flag)
						{
							WriteLittleEndian(writer, newOffsets[index], 8);
						}
					}
					// When ApplyZip64Extra ran, the entry's extra data no longer holds the old
					// Zip64 record. It is written after the new record, and the old extra block is
					// skipped.
					writer.uOW(Entries[index].GetExtraData());
					Reader.Skip(extraLength);
					CopyBytes(Reader, writer, commentLength, null);
					// 46 is the fixed central header size; this running total becomes the
					// directory size in the end records.
					directoryLength += 46 + nameLength + commentLength + Entries[index].GetExtraData().Length + zip64Length;
				}
				index++;
			}
			// The old Zip64 end record is copied up to its count fields (24 bytes), and its
			// counts, directory size and offset are replaced; the new directory starts right after
			// the data, at dataLength. The locator keeps its signature and disk number and now
			// points to the Zip64 end record at dataLength + directoryLength.
			flag = UseZip64;
			if (flag)
			{
				CopyBytes(Reader, writer, 24L, null);
				WriteLittleEndian(writer, entryCount, 8);
				WriteLittleEndian(writer, entryCount, 8);
				WriteLittleEndian(writer, directoryLength, 8);
				WriteLittleEndian(writer, dataLength, 8);
				Reader.Skip(32);
				CopyBytes(Reader, writer, 8L, null);
				WriteLittleEndian(writer, dataLength + directoryLength, 8);
				Reader.Skip(8);
				CopyBytes(Reader, writer, 4L, null);
			}
			// In the ordinary end record, the signature and disk numbers are kept and both entry
			// counts are capped at 65535, so 70000 entries write 65535. The offset is saturated
			// when Zip64 is in use, the old 12 bytes of counts, size and offset are skipped, and
			// the comment length and comment are copied through to the end.
			CopyBytes(Reader, writer, 8L, null);
			int countField = entryCount;
			flag = countField > 65534;
			if (flag)
			{
				countField = 65535;
			}
			for (int n = 0; n < 2; n++)
			{
				WriteLittleEndian(writer, countField, 2);
			}
			WriteLittleEndian(writer, directoryLength, 4);
			flag = UseZip64;
			if (flag)
			{
				WriteLittleEndian(writer, -1L, 4);
			}
			else
			{
				WriteLittleEndian(writer, dataLength, 4);
			}
			Reader.Skip(12);
			CopyBytes(Reader, writer, 0L - 1, null);
			// The original file is handled only after the output is complete: Rg on it must return
			// true or an IOException is thrown, and ReplaceFile then moves the temporary file into
			// place.
			writer.aO();
			Reader.Flush();
			FileInfoWrapper target = new FileInfoWrapper(FileName);
			flag = target.Rg();
			if (!flag)
			{
				throw new IOException("Unable to overwrite file " + FileName + ".");
			}
			ReplaceFile(tempFile, target, component.GetInheritPermissions());
			// Reopens and reparses so that Entries and their offsets match the rewritten file.
			Reader = new DataStream(target, "r");
			ReadCentralDirectory();
		}

		/// <summary>
		/// Uses the same two-pass rewrite as RemoveEntries, with three differences. Entries flagged
		/// in replace get new data built from the TarEntry at the same index of items. Every entry
		/// is counted. Central directory headers are generated from Entries instead of being
		/// copied.
		/// </summary>
		public void UpdateEntries(bool[] replace, UntypedList items, ArchiveComponent2 component)
		{
			bool readLength = !Reader.HasRandomAccessFile();
			if (readLength)
			{
				throw new IOException("Delete is not currently supported for in-memory archives.");
			}
			FileInfoWrapper tempFile = FileInfoWrapper.w("ipwz", "tmp");
			ArchiveWriter2 writer = new ArchiveWriter2(tempFile);
			Reader.SetPosition(0L);
			long[] newOffsets = new long[Entries.Length];
			long dataLength = 0L;
			int entryCount = 0;
			int index = 0;
			while (index < Entries.Length)
			{
				long entryLength = 0L;
				readLength = index == Entries.Length - 1;
				if (readLength)
				{
					entryLength = CentralDirectoryOffset - Entries[index].GetUncompressedSize();
				}
				else
				{
					entryLength = Entries[index + 1].GetUncompressedSize() - Entries[index].GetUncompressedSize();
				}
				readLength = !replace[index];
				if (readLength)
				{
					entryCount++;
					CopyBytes(Reader, writer, entryLength, component);
					readLength = component.IsCancelled();
					if (readLength)
					{
						writer.aO();
						tempFile.Rg();
						return;
					}
					newOffsets[index] = dataLength;
					dataLength += entryLength;
				}
				else
				{
					// The old data is skipped, and the new entry is written straight into the
					// temporary file through a ZipWriterAdapter2 using the component's codec and
					// this archive's encoding.
					entryCount++;
					long remaining = entryLength;
					int skipStep = 1000000000;
					while (remaining > skipStep)
					{
						Reader.Skip(skipStep);
						remaining -= skipStep;
					}
					Reader.Skip((int)remaining);
					ZipWriterAdapter2 file = new ZipWriterAdapter2(writer, component.CreateCodec(), EncodingName);
					file.SetIgnoreStreamEnd(false);
                    // SetTrackCrc is turned on when component.jly exceeds Zip64SizeThreshold or
                    // the component holds at least 65534 entries.
                    readLength = component.jly > ZipConstants2.Zip64SizeThreshold;
					if (readLength)
					{
						file.SetTrackCrc(true);
					}
					readLength = component.Entries.CountItems() >= 65534;
					if (readLength)
					{
						file.SetTrackCrc(true);
					}
					// The item's fields are passed to CreateEntry, and the returned entry's
					// GetSize result is stored back with SetOffset on the component's entry at the
					// same index.
					ZipEntry newEntry = (ZipEntry)component.CreateEntry(((TarEntry)items.PeekAt(index)).GetHeaderName(), ((TarEntry)items.PeekAt(index)).GetPath(), ((TarEntry)items.PeekAt(index)).GetAttempts(), ((TarEntry)items.PeekAt(index)).GetName(), ((TarEntry)items.PeekAt(index)).GetSource(), UnixTime.ToUnixMillis(((TarEntry)items.PeekAt(index)).GetSize()), file, ((TarEntry)items.PeekAt(index)).GetState(), ((TarEntry)items.PeekAt(index)).GetHeaderGroup(), ((TarEntry)items.PeekAt(index)).GetActive(), ((TarEntry)items.PeekAt(index)).GetHeaderMode(), ((TarEntry)items.PeekAt(index)).GetHeaderExtra());
					((TarEntry)component.Entries.PeekAt(index)).SetOffset(newEntry.GetSize());
					// Only when component.i is false does the new entry replace Entries[index] and
					// receive an offset; otherwise newOffsets[index] stays 0 and dataLength does
					// not grow.
					readLength = !component.i;
					if (readLength)
					{
						Entries[index] = newEntry;
						newOffsets[index] = dataLength;
						dataLength += newEntry.GetLocalOffset();
						// The written length is summed from the entry: the compressed data
						// (GetLocalOffset), the 30-byte local header with encoded name and extra
						// data, 20 more bytes when IsEncrypted, plus GetUncompressedSize and
						// GetInternalAttributes.
						dataLength += 30 + EncodeName(Entries[index].GetName()).Length + Entries[index].GetExtraData().Length + (Entries[index].IsEncrypted() ? 20L : 0L);
						dataLength = dataLength + newEntry.GetUncompressedSize() + newEntry.GetInternalAttributes();
					}
				}
				index++;
			}
			int directoryLength = 0;
			index = 0;
			while (index < Entries.Length)
			{
				// Each header is built from the entry: signature, version made by and version
				// needed (both GetVersionNeededToExtract), flags from GetGeneralPurposeFlags,
				// method from GetVersionNeeded, DOS time, CRC from GetSize, then the sizes. Unlike
				// RemoveEntries, a Zip64 value is used only when the value itself exceeds
				// MaxZip32Value.
				ZipEntry entry = Entries[index];
				int zip64Length = 0;
				int method = entry.GetVersionNeeded();
				WriteInt32(33639248, writer);
				WriteUInt16(entry.GetVersionNeededToExtract(), writer);
				WriteUInt16(entry.GetVersionNeededToExtract(), writer);
				WriteUInt16(GetGeneralPurposeFlags(entry), writer);
				WriteUInt16((short)method, writer);
				WriteInt32(entry.GetDosTime(), writer);
				WriteInt32((int)entry.GetSize(), writer);
				long compressedSize = entry.GetLocalOffset();
				readLength = compressedSize > ZipConstants2.MaxZip32Value;
				if (readLength)
				{
					WriteInt32(-1, writer);
					zip64Length += 8;
				}
				else
				{
					WriteInt32((int)compressedSize, writer);
				}
				long uncompressedSize = entry.GetTicks();
				readLength = uncompressedSize > ZipConstants2.MaxZip32Value;
				if (readLength)
				{
					WriteInt32(-1, writer);
					zip64Length += 8;
				}
				else
				{
					WriteInt32((int)uncompressedSize, writer);
				}
				readLength = newOffsets[index] > ZipConstants2.MaxZip32Value;
				if (readLength)
				{
					zip64Length += 8;
				}
				readLength = zip64Length > 0;
				if (readLength)
				{
					zip64Length += 4;
				}
				byte[] bytes = EncodeName(entry.GetName());
				WriteUInt16(bytes.Length, writer);
				byte[] bytes2 = entry.GetExtraData();
				WriteUInt16(bytes2.Length + zip64Length, writer);
				byte[] array = EncodeName(entry.GetComment());
				WriteUInt16(array.Length, writer);
				WriteUInt16(0, writer);
				// After a zero disk start, the internal attributes are written as 1 when IsUtf8 is
				// true and 0 otherwise.
				WriteUInt16(entry.IsUtf8() ? 1 : 0, writer);
				// A name ending in "/" must have bit 0x10 set in GetFlags (the external
				// attributes); otherwise the rewrite stops with an IOException before the output
				// is finished.
				readLength = entry.GetName().EndsWith("/") && (entry.GetFlags() & 16) == 0;
				if (readLength)
				{
					throw new IOException("Mismatch in directory attribute.");
				}
				WriteInt32(entry.GetFlags(), writer);
				readLength = newOffsets[index] > ZipConstants2.MaxZip32Value;
				if (readLength)
				{
					WriteInt32(-1, writer);
				}
				else
				{
					WriteInt32((int)newOffsets[index], writer);
				}
				writer.MV(bytes, 0, bytes.Length);
				// The old header is read only for its lengths, so the reader can be moved past it.
				// From 42 the offset, name, extra and comment are skipped in stored order, which
				// leaves the reader at the next old header and finally at the old trailer records.
				long headerStart = Reader.GetPosition();
				Reader.SetPosition(headerStart + 28);
				int nameLength = ReadShort();
				Reader.SetPosition(headerStart + 32);
				int commentLength = ReadShort();
				Reader.SetPosition(headerStart + 30);
				int extraLength = ReadShort();
				Reader.SetPosition(headerStart + 42);
				Reader.Skip(4);
				Reader.Skip(nameLength);
				readLength = zip64Length > 0;
				if (readLength)
				{
					WriteLittleEndian(writer, 1L, 2);
					WriteLittleEndian(writer, zip64Length - 4, 2);
					readLength = Entries[index].GetTicks() > ZipConstants2.MaxZip32Value;
					if (readLength)
					{
						WriteLittleEndian(writer, Entries[index].GetTicks(), 8);
					}
					readLength = Entries[index].GetLocalOffset() > ZipConstants2.MaxZip32Value;
					if (readLength)
					{
						WriteLittleEndian(writer, Entries[index].GetLocalOffset(), 8);
					}
					readLength = newOffsets[index] > ZipConstants2.MaxZip32Value;
					if (readLength)
					{
						WriteLittleEndian(writer, newOffsets[index], 8);
					}
				}
				writer.uOW(Entries[index].GetExtraData());
				Reader.Skip(extraLength);
				Reader.Skip(commentLength);
				writer.MV(array, 0, array.Length);
				directoryLength += 46 + bytes.Length + array.Length + Entries[index].GetExtraData().Length + zip64Length;
				index++;
			}
			// The trailer records are written exactly as in RemoveEntries.
			readLength = UseZip64;
			if (readLength)
			{
				CopyBytes(Reader, writer, 24L, null);
				WriteLittleEndian(writer, entryCount, 8);
				WriteLittleEndian(writer, entryCount, 8);
				WriteLittleEndian(writer, directoryLength, 8);
				WriteLittleEndian(writer, dataLength, 8);
				Reader.Skip(32);
				CopyBytes(Reader, writer, 8L, null);
				WriteLittleEndian(writer, dataLength + directoryLength, 8);
				Reader.Skip(8);
				CopyBytes(Reader, writer, 4L, null);
			}
			CopyBytes(Reader, writer, 8L, null);
			int countField = entryCount;
			readLength = countField > 65534;
			if (readLength)
			{
				countField = 65535;
			}
			for (int n = 0; n < 2; n++)
			{
				WriteLittleEndian(writer, countField, 2);
			}
			WriteLittleEndian(writer, directoryLength, 4);
			readLength = UseZip64;
			if (readLength)
			{
				WriteLittleEndian(writer, -1L, 4);
			}
			else
			{
				WriteLittleEndian(writer, dataLength, 4);
			}
			Reader.Skip(12);
			CopyBytes(Reader, writer, 0L - 1, null);
			writer.aO();
			Reader.Flush();
			FileInfoWrapper target = new FileInfoWrapper(FileName);
			readLength = target.Rg();
			if (!readLength)
			{
                throw new IOException("Unable to overwrite file " + FileName + ".");
            }
			ReplaceFile(tempFile, target, component.GetInheritPermissions());
			Reader = new DataStream(target, "r");
			ReadCentralDirectory();
		}

		/// <summary>
		/// With inheritPermissions true, the temporary file is copied over the target through
		/// UserDataSettings.CopyFile and then removed with XPathNode.DeleteFile. Otherwise q is
		/// called on the source with the target.
		/// </summary>
		private void ReplaceFile(FileInfoWrapper source, FileInfoWrapper target, bool inheritPermissions)
		{
			bool flag = inheritPermissions;
			if (flag)
			{
				UserDataSettings.CopyFile(source.Rf(), target.Rf(), true, 726, 'ʣ');
				XPathNode.DeleteFile(source.Rf(), 441, 407);
			}
			else
			{
				source.q(target);
			}
		}

		/// <summary>
		/// ReadCentralDirectory passes the raw flags to SetKeyLength, and any GetKeyLength value
		/// other than -1 is returned unchanged. For -1, only bit 0 is set, taken from IsStreamed,
		/// so such an entry with IsStreamed true gives 1.
		/// </summary>
		private int GetGeneralPurposeFlags(ZipEntry h)
		{
			int num;
			bool flag = h.GetKeyLength() != -1;
			if (flag)
			{
				num = h.GetKeyLength();
			}
			else
			{
				num = 0;
				flag = h.IsStreamed();
				if (flag)
				{
					num |= 1;
				}
			}
			return num;
		}


		/// <summary>
		/// Writes the low byte first and only the low 16 bits of h, so -1 becomes 0xFF, 0xFF.
		/// </summary>
		protected internal void WriteUInt16(int h, ArchiveWriter2 i)
		{
			i.uOW((int)(byte)h);
			i.uOW((int)(byte)(h >> 8));
		}

		/// <summary>
		/// Little-endian: the low 16 bits and then the high 16 bits. WriteInt32(-1) writes four
		/// 0xFF bytes, the Zip64 marker.
		/// </summary>
		protected internal void WriteInt32(int h, ArchiveWriter2 i)
		{
			WriteUInt16(h, i);
			WriteUInt16(h >> 16, i);
		}

		protected internal void WriteInt64(long h, ArchiveWriter2 i)
		{
			WriteInt32((int)h, i);
			WriteInt32((int)(h >> 32), i);
		}

		/// <summary>
		/// Makes the same encoding choice as ReadName, so lengths computed here match the bytes
		/// written. An encoding failure becomes an IOException naming EncodingName.
		/// </summary>
		private byte[] EncodeName(string h)
		{
			byte[] bytes;
			try
			{
				bool readLength = EncodingName == "UTF-8";
				if (readLength)
				{
					bytes = DataCodec.EncodeDefault(h);
				}
				else
				{
					bytes = DataCodec.EncodeWithName(h, EncodingName);
				}
			}
			catch (ProtocolException)
			{
				throw new IOException("Invalid encoding " + EncodingName + ".");
			}
			return bytes;
		}

		/// <summary>
		/// Extracts the specified entry from the Zip archive into an input stream.
		/// </summary>
		/// <param name="index">The entry in the archive to extract.</param>
		/// <returns>A Stream corresponding to the entry.</returns>
		/// <exception cref="IOException">An i/o error occurs.</exception>

		public InputStream OpenEntry(int index)

		{
			// Close sets Entries to null, so opening an entry after Close fails with code 199.
			bool flag = Entries == null;
			if (flag)
			{

				throw new ProtocolException(199, "Zip file has closed");
			}
			ZipEntry entry = this.GetEntry(index);
			// Validates the local header and returns where the entry data begins; the range stream
			// then exposes exactly GetLocalOffset bytes, the compressed size.
			long dataOffset = CheckLocalHeader(entry, index);
			int method = entry.GetFileMode();
			InputStream baseStream = new RangeStream(Reader, dataOffset, entry.GetLocalOffset());

			// IsStreamed holds the encryption bit. Encrypted entries need a non-empty password and
			// are decrypted before decompression: AES when IsAesEncrypted, otherwise
			// DecryptingStream2 when IsZipCrypto, and ZipDecryptStream2 with the CRC and DOS time
			// in any other case.
			bool readLength = entry.IsStreamed();
			if (readLength)
			{
				readLength = Password.Length == 0;
				if (readLength)
				{
					throw new ProtocolException(105, "A password is required, but was not supplied.");
				}
				readLength = entry.IsAesEncrypted();
				if (readLength)
				{
					baseStream = new AesDecryptStream2(baseStream, Password, entry.GetEncryptionMethod(), entry.GetLocalOffset(), Encryption);
				}
				else
				{
					readLength = entry.IsZipCrypto();
					if (readLength)
					{
						baseStream = new DecryptingStream2(baseStream, Password, entry.GetLocalOffset());
					}
					else
					{
						baseStream = new ZipDecryptStream2(baseStream, Password, entry.GetSize(), entry.GetDosTime());
					}
				}
			}
			// CRC checking is turned off only for entries where IsAesVersionTwo is true.
			bool checkCrc = !entry.IsAesVersionTwo();
			InputStream result;

			// Method ids follow the ZIP format: 0 stored, 8 deflate, 9 deflate64, 12 BZip2 and 98
			// PPMd. The masked CRC is cast to int for the checking stream, and any other id throws
			// code 199.
			int num3 = method;
			switch (num3)
			{
				case 0:
					result = new CrcCheckStream2(baseStream, (int)(entry.GetSize() & unchecked((long)0xffffffffu)), checkCrc);
					break;
				case 8:
					result = new DeflateStream(baseStream, new DecoderBase(), 4096, (int)(entry.GetSize() & unchecked((long)0xffffffffu)), checkCrc);
					break;
				case 9:
					result = new DeflateStream(baseStream, new WideWindowInflater(), 4096, (int)(entry.GetSize() & unchecked((long)0xffffffffu)), checkCrc);
					break;
				case 98:
					result = new DeflateStream(baseStream, (DecoderBase)new PpmdDecoder(entry.GetLocalOffset()), 4096, (int)(entry.GetSize() & unchecked((long)0xffffffffu)), checkCrc);
					break;
				case 12:
					result = new BZip2Stream(baseStream, new BZip2Decoder(), 4096, (int)(entry.GetSize() & unchecked((long)0xffffffffu)), checkCrc);
					break;
				default:
					throw new ProtocolException(199, "Unsupported compression method");
			}
			return result;
		}

		/// <summary>
		/// Ends the resource, releasing the lock on the zip file.
		/// </summary>
		public virtual void Close()

		{
			// A detached archive already flushed its reader in Detach, so only an attached one is
			// flushed here; Entries is cleared in both cases.
			bool doDisposeTemporaryFile = detached;

			if (!doDisposeTemporaryFile)
			{
				Reader.Flush();
			}
			Entries = null;
		}

		/// <summary>
		/// Flushes and marks the archive detached. For a file-backed archive it also stores the
		/// file's Ra value in chunk.Offset, so Reload and HasChanged can tell whether the file
		/// changed meanwhile.
		/// </summary>
		public void Detach()
		{
			Reader.Flush();
			detached = true;
			bool readLength = Reader.HasRandomAccessFile();
			if (!readLength)
			{
				return;
			}
			chunk.Offset = new FileInfoWrapper(FileName).Ra();
		}

		/// <summary>
		/// Clears the detached flag, or flushes when not detached, then zeroes the snapshot, so a
		/// later HasChanged compares Ra against 0.
		/// </summary>
		public void Reset()
		{
			bool readLength = !detached;
			if (!readLength)
			{
				detached = false;
			}
			else
			{
				Reader.Flush();
			}
			chunk.Offset = 0L;
		}

		/// <summary>
		/// For file-backed archives, reopens the file and clears detached. The central directory is
		/// parsed again only when Ra differs from the snapshot; otherwise the existing Entries stay
		/// in use with the new reader. A failed reparse flushes the new reader, leaves Entries null
		/// and rethrows.
		/// </summary>
		public void Reload()
		{
			bool readLength = Reader.HasRandomAccessFile();
			if (!readLength)
			{
				return;
			}
			detached = false;
			FileInfoWrapper fileStream = new FileInfoWrapper(FileName);
			Reader = new DataStream(fileStream, "r");
			readLength = chunk.Offset != new FileInfoWrapper(FileName).Ra();
			if (readLength)
			{
				Entries = null;
				try
				{
					ReadCentralDirectory();
				}
				catch (IOException)
				{
					Reader.Flush();
					throw;
				}
			}
		}

		/// <summary>
		/// Array and stream archives always report no change; file archives compare the file's Ra
		/// with the snapshot taken in Detach.
		/// </summary>
		public bool HasChanged()
		{
			bool readLength = Reader.HasRandomAccessFile();
			bool result;
			if (!readLength)
			{
				result = false;
			}
			else
			{
				result = chunk.Offset != new FileInfoWrapper(FileName).Ra();
			}
			return result;
		}
	}
}
