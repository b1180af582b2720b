/*
 * Reads and rewrites a ZIP archive held in a file, a byte array or a ByteSink, all wrapped in one
 * HybridStream that every reader method positions with Seek. Each constructor runs
 * ReadCentralDirectory, which finds the end record by scanning backwards, follows it to the Zip64
 * records when a field holds its saturated value, and fills Entries with one ZipEntryOptions2 per
 * central header, moving the Zip64 values out of each entry's extra data. OpenEntryStream checks
 * an entry's local header against that table and stacks decryption and decompression streams over
 * the entry's bytes. RemoveEntries and SaveEntries copy a file-backed archive into a temporary
 * file, rebuild the central directory and trailer with new offsets, swap the file in and reread
 * the directory. MarkSaved, Reset, Refresh and HasExternalChanges share the saved flag and
 * last-write ticks kept in state.
 */
using System;
using System.IO;
namespace FenreNix
{
    internal class ZipArchiveFile
    {
        /// <summary>
        /// Sets the defaults every other constructor builds on: EntryCount stays -1 until a central
        /// directory has been read, and an empty Password means no password, which OpenEntryStream
        /// rejects for encrypted entries.
        /// </summary>
        public ZipArchiveFile(IChunkWriter handler)
        {
            this.state = new ZipArchiveStateHolder.ArchiveState();
            this.UseZip64 = false;
            this.state.Lenient = false;
            this.Encryption = null;
            this.CentralDirectoryOffset = 0L;
            this.TextEncoding = "";
            this.Comment = "";
            this.ArchivePath = "";
            this.Password = new byte[0];
            this.EntryCount = -1;
            this.ExtraData = null;
            this.state.SavedWriteTicks = 0L;
            this.state.Saved = false;
            this.handler = handler;
        }
        /// <summary>
        /// Opens the archive at path read-only and reads its central directory at once, so a file
        /// with no valid end record fails here rather than on first use.
        /// </summary>
        public ZipArchiveFile(string path, string encoding, IChunkWriter handler, bool lenient) : this(handler)
        {
            this.state.Lenient = lenient;
            this.TextEncoding = encoding;
            this.ArchivePath = path;
            FileHandle file = new FileHandle(path);
            // A file longer than Zip64Threshold turns Zip64 handling on before any record is read;
            // ReadCentralDirectory can also turn it on from saturated fields.
            if (file.Length > ZipArchiveFile.Zip64Threshold)
            {
                this.UseZip64 = true;
            }
            this.ArchiveStream = new HybridStream(file, "r");
            try
            {
                this.ReadCentralDirectory();
            }
            catch (Exception ex)
            {
                this.ArchiveStream.Flush();
                throw ex;
            }
        }
        /// <summary>
        /// Reads an archive from memory; ArchivePath stays empty, so the file-based operations that
        /// need a path have nothing to open. A failure in ReadCentralDirectory propagates without
        /// flushing the stream.
        /// </summary>
        public ZipArchiveFile(byte[] data, string encoding, IChunkWriter handler, bool lenient) : this(handler)
        {
            this.state.Lenient = lenient;
            this.TextEncoding = encoding;
            this.ArchivePath = "";
            this.ArchiveStream = new HybridStream(data);
            this.ReadCentralDirectory();
        }
        /// <summary>
        /// Same as the byte-array constructor, but the archive bytes come from the supplied
        /// ByteSink.
        /// </summary>
        public ZipArchiveFile(ByteSink stream, string encoding, IChunkWriter handler, bool lenient) : this(handler)
        {
            this.state.Lenient = lenient;
            this.TextEncoding = encoding;
            this.ArchivePath = "";
            this.ArchiveStream = new HybridStream(stream);
            this.ReadCentralDirectory();
        }
        /// <summary>
        /// Stores the array itself; OpenEntryStream passes it to the decryptors and treats a
        /// zero-length array as no password.
        /// </summary>
        public virtual void SetPassword(byte[] password)
        {
            this.Password = password;
        }
        /// <summary>
        /// Assembles a little-endian value of length bytes by walking from the highest byte down
        /// and shifting left by 8 each step. Example: bytes 52, 18 at offset give 18 * 256 + 52 =
        /// 4660. With length 8 and the top bit set the result is negative.
        /// </summary>
        private static long ReadLittleEndian(byte[] buffer, int offset, int length)
        {
            if (offset > buffer.Length - (length - 1))
            {
                throw new IOException("Internal out of bounds error in ParseLeShort.");
            }
            long value = 0L;
            for (int index = length - 1; index >= 0; index--)
            {
                value = value << 8 | (long)(buffer[offset + index] & 255);
            }
            return value;
        }
        /// <summary>
        /// Fixed-width wrappers over ReadLittleEndian; the int casts keep the low bits, so
        /// ReadIntAt on four 255 bytes returns -1 and callers must mask to get 4294967295.
        /// </summary>
        public static int ReadShortAt(byte[] buffer, int offset)
        {
            return (int)ZipArchiveFile.ReadLittleEndian(buffer, offset, 2);
        }
        public static int ReadIntAt(byte[] buffer, int offset)
        {
            return (int)ZipArchiveFile.ReadLittleEndian(buffer, offset, 4);
        }
        public static long ReadLongAt(byte[] buffer, int offset)
        {
            return ZipArchiveFile.ReadLittleEndian(buffer, offset, 8);
        }
        /// <summary>
        /// ReadRequiredByte's value is masked to 0..255 so the shifts in ReadShort and ReadInt
        /// never carry a sign.
        /// </summary>
        internal int ReadByte()
        {
            return (int)this.ArchiveStream.ReadRequiredByte() & 255;
        }
        /// <summary>
        /// Reads two bytes in order and puts the first in the low position: bytes 1, 2 give 1 | 2
        /// &lt;&lt; 8 = 513.
        /// </summary>
        internal int ReadShort()
        {
            return this.ReadByte() | this.ReadByte() << 8;
        }
        internal int ReadInt()
        {
            return this.ReadShort() | this.ReadShort() << 16;
        }
        /// <summary>
        /// Both halves are masked with 4294967295 before combining; without the mask a low half
        /// with its top bit set would sign-extend and overwrite the high half.
        /// </summary>
        internal long ReadLong()
        {
            long low = (long)this.ReadInt() & 4294967295L;
            long high = ((long)this.ReadInt() & 4294967295L) << 32;
            return low | high;
        }
        /// <summary>
        /// Reads exactly length bytes from the current position and decodes them, so the stream
        /// ends right after the string, where the next field begins.
        /// </summary>
        internal string ReadString(int length)
        {
            byte[] bytes = new byte[length];
            this.ArchiveStream.ReadBytes(bytes, 0, bytes.Length);
            // When TextEncoding counts as empty by StringMatcher, PemConverter's default decoding
            // is used; otherwise the named encoding.
            if (StringMatcher.StringEquals(this.TextEncoding, "", 'ȵ', 'ȡ'))
            {
                return PemConverter.DecodeDefault(bytes);
            }
            return PemConverter.DecodeWithEncoding(bytes, this.TextEncoding);
        }
        /// <summary>
        /// Follows the Zip64 locator that sits just before the end record at endOffset to the Zip64
        /// end record, and replaces EntryCount and CentralDirectoryOffset with its 64-bit values.
        /// Multi-disk archives are refused.
        /// </summary>
        internal void ReadZip64EndOfCentralDirectory(long endOffset)
        {
            // The locator is 20 bytes long, so the first probe lands at endOffset - 20; the extra
            // +1 is undone by the decrement at the top of the loop.
            long position = endOffset - 20L + 1L;
            do
            {
                position--;
                // 65557 is the 22-byte end record plus the largest 16-bit comment length, 65535;
                // no record the search wants can begin further from the end than that.
                if (position < 0L || (long)this.ArchiveStream.Length - position > 65557L)
                {
                    throw new CodecException(101, "The central directory was not found.");
                }
                this.ArchiveStream.Seek(position);
            }
            while (this.ReadInt() != 117853008);
            // The first field after the locator signature is the disk holding the Zip64 end
            // record, which must be disk 0.
            if (this.ReadInt() != 0)
            {
                throw new CodecException(101, "Archives spanning multiple disks are not supported.");
            }
            long zip64EndOffset = this.ReadLong();
            // In lenient mode the short-circuit skips reading the total-disk count altogether; the
            // Seek that follows makes the skipped bytes harmless.
            if (!(this.state.Lenient || this.ReadInt() == 1))
            {
                throw new CodecException(101, "Archives spanning multiple disks are not supported.");
            }
            // zip64EndOffset is an absolute position read from the locator, so a corrupt value
            // moves reading to an arbitrary place and the signature check below catches it.
            this.ArchiveStream.Seek(zip64EndOffset);
            int signature = this.ReadInt();
            if (signature != 101075792)
            {
                throw new CodecException(101, "The Zip64 central directory was not found.");
            }
            // Skips the 8-byte record size and the 2-byte version-made-by field to reach the
            // version needed.
            this.ReadLong();
            this.ReadShort();
            int versionNeeded = this.ReadShort();
            // Archives needing a version above 45 are refused unless Lenient is set.
            if (!this.state.Lenient && versionNeeded > 45)
            {
                throw new CodecException(101, "The archive was created using an unsupported version of Zip.");
            }
            // One 8-byte read covers two 4-byte fields, this disk's number and the disk where the
            // directory starts; both must be zero.
            long diskNumbers = this.ReadLong();
            if (diskNumbers != 0L)
            {
                throw new CodecException(101, "Archives spanning multiple disks are not supported.");
            }
            // Skips the count of entries on this disk; only the total count that follows is used.
            this.ReadLong();
            long entryCount = this.ReadLong();
            // Each central header is at least 46 bytes, so a 4600-byte archive can hold at most
            // 100 entries; larger counts, negatives and values above int.MaxValue are rejected
            // before the Entries array is sized from them.
            if (entryCount < 0L || entryCount > (long)int.MaxValue || entryCount > (long)this.ArchiveStream.Length / 46L)
            {
                throw new CodecException(101, "Invalid number of entries in the Zip64 central directory.");
            }
            this.EntryCount = (int)entryCount;
            // Skips the directory size and reads the 64-bit start offset that ReadCentralDirectory
            // seeks to next.
            this.ReadLong();
            this.CentralDirectoryOffset = this.ReadLong();
        }
        /// <summary>
        /// Pulls the Zip64 field (header id 1) out of the shared ExtraData and leaves ExtraData
        /// holding the remaining fields; the caller must load ExtraData first.
        /// </summary>
        private byte[] TakeZip64Extra()
        {
            return this.FindExtraField(this.ExtraData, 1, true);
        }
        /// <summary>
        /// Walks extra data as a chain of records: a 2-byte id, a 2-byte size, then size bytes.
        /// Returns a copy of the first record's payload whose id matches headerId, or an empty
        /// array when the chain ends without one. With remove set, ExtraData is replaced by the
        /// input minus that whole record. Empty input returns empty at once; 1 to 3 bytes, a
        /// truncated header or a payload running past the end throw.
        /// </summary>
        private byte[] FindExtraField(byte[] extra, int headerId, bool remove)
        {
            if (extra.Length == 0)
            {
                return new byte[0];
            }
            if (extra.Length < 4)
            {
                throw new CodecException(101, "Invalid format for extra data.");
            }
            int offset = 0;
            while (true)
            {
                // Reaching the end exactly means every record was well formed and none matched.
                if (offset == extra.Length)
                {
                    return new byte[0];
                }
                if (extra.Length < offset + 4)
                {
                    throw new CodecException(101, "Invalid format for extra data.");
                }
                int id = ZipArchiveFile.ReadShortAt(extra, offset);
                int size = ZipArchiveFile.ReadShortAt(extra, offset + 2);
                if (id == headerId)
                {
                    byte[] field = new byte[size];
                    // A declared size that runs past the array is an error only for the record
                    // being extracted; sizes of skipped records are only checked through the next
                    // loop pass.
                    if (offset + 4 + size > extra.Length)
                    {
                        throw new CodecException(101, "Unexpected end to extra data.");
                    }
                    ByteHelper.CopyArray(extra, offset + 4, field, 0, field.Length);
                    if (!remove)
                    {
                        return field;
                    }
                    // Removal example: 28 bytes holding an id-1 record of size 16 followed by a
                    // record of size 4 leave ExtraData as the final 8 bytes, shifted to the start.
                    this.ExtraData = new byte[extra.Length - (field.Length + 4)];
                    ByteHelper.CopyArray(extra, 0, this.ExtraData, 0, offset);
                    ByteHelper.CopyArray(extra, offset + 4 + field.Length, this.ExtraData, offset, this.ExtraData.Length - offset);
                    return field;
                }
                offset += 4 + size;
            }
        }
        /// <summary>
        /// Moves values that did not fit in 32 bits from the entry's Zip64 extra field into the
        /// entry, and stores the extra data back without that field so later writes can rebuild it.
        /// </summary>
        private void ApplyZip64ExtraData(ZipEntryOptions2 entry)
        {
            // ExtraData is shared instance state used as the working buffer for TakeZip64Extra; it
            // is overwritten for every entry.
            this.ExtraData = entry.GetExtraData();
            byte[] zip64 = this.TakeZip64Extra();
            entry.SetExtraData(this.ExtraData);
            if (zip64.Length > 0)
            {
                entry.SetEncrypted(true);
            }
            // Zip64 values appear only for fields stored as 4294967295, in a fixed order:
            // GetCheckpoint's value, then GetDataOffset's, then GetFileSize's. An entry with only
            // the second saturated reads it from offset 0, and the field must then be exactly 8
            // bytes long.
            int offset = 0;
            if (entry.GetCheckpoint() == 4294967295L)
            {
                entry.SetCheckpoint(ZipArchiveFile.ReadLongAt(zip64, offset));
                offset += 8;
            }
            if (entry.GetDataOffset() == 4294967295L)
            {
                entry.SetDataOffset(ZipArchiveFile.ReadLongAt(zip64, offset));
                offset += 8;
            }
            if (entry.GetFileSize() == 4294967295L)
            {
                entry.SetFileSize(ZipArchiveFile.ReadLongAt(zip64, offset));
                offset += 8;
            }
            // The consumed length must match the field length, so an empty field with no saturated
            // values passes and any surplus or shortfall throws.
            if (offset != zip64.Length)
            {
                throw new CodecException(101, "Invalid Zip64 Extra Data Header. [" + offset + "]");
            }
        }
        /// <summary>
        /// Reads the local-header Zip64 field, which holds two 8-byte values, into a throwaway
        /// entry: the first into Checkpoint and the second into DataOffset. The field must be
        /// exactly 16 bytes.
        /// </summary>
        private ZipEntryOptions2 ParseLocalZip64Extra(byte[] extra)
        {
            ZipEntryOptions2 entry = new ZipEntryOptions2("dummy");
            this.ExtraData = extra;
            byte[] zip64 = this.TakeZip64Extra();
            int offset = 0;
            entry.SetCheckpoint(ZipArchiveFile.ReadLongAt(zip64, offset));
            offset += 8;
            entry.SetDataOffset(ZipArchiveFile.ReadLongAt(zip64, offset));
            offset += 8;
            if (offset != zip64.Length)
            {
                throw new CodecException(101, "Invalid Zip64 Local Extra Data Header. [" + offset + "]");
            }
            return entry;
        }
        /// <summary>
        /// Locates the end record, switches to the Zip64 records when needed, reads the archive
        /// comment, then walks EntryCount central headers from CentralDirectoryOffset, building one
        /// entry each. Entries is rebuilt from scratch, and the stream is left just past the last
        /// header.
        /// </summary>
        internal void ReadCentralDirectory()
        {
            // The end record is at least 22 bytes, so the backward search starts where a record
            // with no comment would begin.
            long position = (long)this.ArchiveStream.Length - 22L;
            do
            {
                if (position < 0L || (long)this.ArchiveStream.Length - position > 65557L)
                {
                    throw new CodecException(101, "The central directory was not found.");
                }
                // Seeks first and decrements after, so each loop pass probes one byte earlier than
                // the last.
                this.ArchiveStream.Seek(position--);
            }
            while (this.ReadInt() != 101010256);
            // The signature has just been read, so the record starts 4 bytes back; all following
            // reads use fixed offsets from it.
            long endOffset = this.ArchiveStream.GetPosition() - 4L;
            if (this.ReadShort() != 0)
            {
                throw new CodecException(101, "Archives spanning multiple disks are not supported.");
            }
            // Offset 10 holds the total entry count and offset 16 the 32-bit directory start.
            this.ArchiveStream.Seek(endOffset + 10L);
            this.EntryCount = this.ReadShort();
            this.ArchiveStream.Seek(endOffset + 16L);
            this.CentralDirectoryOffset = ((long)this.ReadInt() & 4294967295L);
            // A saturated count (65535) or offset (4294967295) means the real values live in the
            // Zip64 end record, which overwrites both.
            if (this.CentralDirectoryOffset == 4294967295L || this.EntryCount == 65535)
            {
                this.UseZip64 = true;
                this.ReadZip64EndOfCentralDirectory(endOffset);
            }
            // The comment length is at offset 20; the comment itself follows at 22.
            this.ArchiveStream.Seek(endOffset + 20L);
            int commentLength = this.ReadShort();
            if (commentLength > 0)
            {
                this.Comment = this.ReadString(commentLength);
            }
            this.ArchiveStream.Seek(this.CentralDirectoryOffset);
            // Index into Entries is the header's position in the directory, and SetMarker keeps
            // the same index on the entry.
            this.Entries = new ZipEntryOptions2[this.EntryCount];
            for (int index = 0; index < this.EntryCount; index++)
            {
                // Each header begins where the previous one ended, since name, extra data and
                // comment are read in order below.
                long headerOffset = this.ArchiveStream.GetPosition();
                if (this.ReadInt() != 33639248)
                {
                    throw new CodecException(101, "Wrong central directory signature.");
                }
                // Offset 6 is the version needed; offsets 8 onward are read consecutively up to
                // the external attributes at 38.
                this.ArchiveStream.Seek(headerOffset + 6L);
                int versionNeeded = this.ReadShort();
                this.ArchiveStream.Seek(headerOffset + 8L);
                int flags = this.ReadShort();
                // Bit 0 of the flags marks an encrypted entry; it is stored via SetStreamed, and
                // ValidateLocalHeader and OpenEntryStream read it back through IsStreamed.
                bool encrypted = (flags & 1) == 1;
                int method = this.ReadShort();
                int dosTime = this.ReadInt();
                int crc = this.ReadInt();
                // Both sizes are masked to unsigned so 4294967295 can be recognised as the
                // saturated marker.
                long compressedSize = (long)this.ReadInt() & 4294967295L;
                long uncompressedSize = (long)this.ReadInt() & 4294967295L;
                int nameLength = this.ReadShort();
                int extraLength = this.ReadShort();
                int entryCommentLength = this.ReadShort();
                this.ReadShort();
                this.ReadShort();
                int externalAttributes = this.ReadInt();
                this.ArchiveStream.Seek(headerOffset + 42L);
                long localHeaderOffset = (long)this.ReadInt() & 4294967295L;
                // Once any header has a saturated offset or size, UseZip64 stays true, so
                // ApplyZip64ExtraData runs for every later entry with extra data; it changes
                // nothing for entries without saturated fields.
                if (localHeaderOffset == 4294967295L || compressedSize == 4294967295L || uncompressedSize == 4294967295L)
                {
                    this.UseZip64 = true;
                }
                // The name begins at offset 46, right after the local header offset, and
                // ReadString leaves the stream at the extra data.
                ZipEntryOptions2 entry = new ZipEntryOptions2(this.ReadString(nameLength));
                // Method 99 marks the entry through SetEncryption instead of recording a
                // compression method.
                if (method != 99)
                {
                    entry.SetCompressionMethod(method);
                }
                else
                {
                    entry.SetEncryption(true);
                }
                // Storage mapping used across this class: CRC in TimeoutTicks, uncompressed size
                // in Checkpoint, compressed size in DataOffset, general flags in FileAttributes,
                // external attributes in GeneralFlags and local header offset in FileSize.
                entry.SetTimeoutTicks((long)crc & 4294967295L);
                entry.SetCheckpoint(uncompressedSize);
                entry.SetDataOffset(compressedSize);
                entry.SetDosTimestamp(dosTime);
                entry.SetStreamed(encrypted);
                entry.SetFileAttributes(flags);
                entry.SetVersionNeeded(versionNeeded);
                entry.SetGeneralFlags(externalAttributes);
                entry.SetMarker(index);
                entry.SetFileSize(localHeaderOffset);
                // Extra data is read only when present, which keeps the stream aligned for the
                // comment read that follows.
                if (extraLength > 0)
                {
                    byte[] extra = new byte[extraLength];
                    this.ArchiveStream.ReadBytes(extra, 0, extraLength);
                    entry.SetExtraData(extra);
                    // Applied before the strong-encryption and AES lookups, which search the
                    // original extra array, not the stripped copy the entry now holds.
                    if (this.UseZip64)
                    {
                        this.ApplyZip64ExtraData(entry);
                    }
                    // With flag bit 6 set, extra field 23 is parsed by the entry when it is
                    // present and non-empty.
                    if ((flags & 64) != 0)
                    {
                        byte[] strongEncryption = this.FindExtraField(extra, 23, false);
                        if (strongEncryption != null && strongEncryption.Length > 0)
                        {
                            entry.ParseExtraBlock(strongEncryption);
                        }
                    }
                    // AES entries read their settings from extra field 39169; one AesKeyDerivation
                    // is created on the first such entry and shared by all of them when
                    // decrypting.
                    if (entry.IsAesEncrypted())
                    {
                        byte[] aesField = this.FindExtraField(extra, 39169, false);
                        entry.ReadAesExtraData(aesField);
                        if (this.Encryption == null)
                        {
                            this.Encryption = new AesKeyDerivation();
                        }
                    }
                }
                // The entry comment follows the extra data; after it the stream sits at the next
                // central header.
                if (entryCommentLength > 0)
                {
                    entry.SetLabel(this.ReadString(entryCommentLength));
                }
                this.Entries[index] = entry;
            }
        }
        /// <summary>
        /// Indexes Entries directly, so an index out of range throws and a null Entries after
        /// Close2 throws a null reference error.
        /// </summary>
        public ZipEntryOptions2 GetEntry(int index)
        {
            return this.Entries[index];
        }
        /// <summary>
        /// Passes the error to the handler with a one-element array it may change: the error is
        /// thrown only if accept[0] is false afterwards. Non-ignorable errors start as false but
        /// the handler can still accept them.
        /// </summary>
        protected internal void ReportError(bool ignorable, CodecException error, int index)
        {
            bool[] accept = new bool[]
            {
                ignorable
            };
            this.handler.WriteFields(error.GetDescription(), 0, index, this.ArchivePath, accept);
            if (!accept[0])
            {
                throw error;
            }
        }
        /// <summary>
        /// Checks the local header at the entry's FileSize against the central-directory values and
        /// returns the absolute offset of the entry's data. Moves the shared ArchiveStream.
        /// </summary>
        private long ValidateLocalHeader(ZipEntryOptions2 entry, int index)
        {
            long headerOffset = entry.GetFileSize();
            this.ArchiveStream.Seek(headerOffset);
            if (this.ReadInt() != 67324752)
            {
                this.ReportError(false, new CodecException(101, "Wrong local header signature"), index);
            }
            // Local layout: flags at 6, method at 8, time at 10, CRC at 14, sizes at 18 and 22,
            // name and extra lengths at 26 and 28, name at 30.
            this.ArchiveStream.Seek(headerOffset + 6L);
            int flags = this.ReadShort();
            if (entry.IsStreamed() != ((flags & 1) == 1))
            {
                this.ReportError(false, new CodecException(101, "Encryption bit mismatch"), index);
            }
            if (entry.GetEffectiveMethod() != this.ReadShort())
            {
                this.ReportError(false, new CodecException(101, "Compression method mismatch"), index);
            }
            int dosTime = this.ReadInt();
            // A zero local time skips the comparison, and a mismatch is reported as ignorable.
            if (dosTime != 0 && entry.GetDosTimestamp() != dosTime)
            {
                this.ReportError(true, new CodecException(101, "Dos time mismatch"), index);
            }
            this.ArchiveStream.Seek(headerOffset + 26L);
            int nameLength = this.ReadShort();
            int extraLength = this.ReadShort();
            // Example: header at 1000 with a 9-byte name and 20 bytes of extra data puts the data
            // at 1000 + 30 + 9 + 20 = 1059.
            long dataOffset = headerOffset + 30L + nameLength + extraLength;
            long uncompressedSize = 0L;
            long compressedSize = 0L;
            // With flag bit 3 set, CRC and sizes in the local header are not compared, and the
            // data offset is returned straight away.
            if ((flags & 8) == 8)
            {
                return dataOffset;
            }
            // The local CRC is masked to unsigned to match the value held in TimeoutTicks.
            this.ArchiveStream.Seek(headerOffset + 14L);
            if (entry.GetTimeoutTicks() != ((long)this.ReadInt() & 4294967295L))
            {
                this.ReportError(false, new CodecException(101, "CRC mismatch"), index);
            }
            long localCompressed = (long)this.ReadInt() & 4294967295L;
            long localUncompressed = (long)this.ReadInt() & 4294967295L;
            if (localCompressed != 4294967295L)
            {
                compressedSize = localCompressed;
            }
            if (localUncompressed != 4294967295L)
            {
                uncompressedSize = localUncompressed;
            }
            // Either saturated size sends both sizes through the local Zip64 field; a size stored
            // normally is still replaced by the field's value in that case.
            if (localCompressed == 4294967295L || localUncompressed == 4294967295L)
            {
                this.ArchiveStream.Seek(headerOffset + 30L + nameLength);
                byte[] extra = new byte[extraLength];
                for (int i = 0; i < extraLength; i++)
                {
                    extra[i] = this.ArchiveStream.ReadRequiredByte();
                }
                ZipEntryOptions2 local = this.ParseLocalZip64Extra(extra);
                compressedSize = local.GetDataOffset();
                uncompressedSize = local.GetCheckpoint();
            }
            // Sizes left at 0, from a saturated field with no Zip64 data, are reported as
            // mismatches like any other difference.
            if (uncompressedSize != entry.GetCheckpoint())
            {
                this.ReportError(false, new CodecException(101, "Decompressed size mismatch in local header"), index);
            }
            if (compressedSize != entry.GetDataOffset())
            {
                this.ReportError(false, new CodecException(101, "Ccompressed size mismatch in local header"), index);
            }
            return dataOffset;
        }
        /// <summary>
        /// Writes the low length bytes of value, least significant first; -1 with length 4 writes
        /// four 255 bytes, the saturated marker.
        /// </summary>
        private void WriteLittleEndian(ByteWriter output, long value, int length)
        {
            for (int index = 0; index < length; index++)
            {
                output.WriteByte((int)((byte)(value >> 8 * index)));
            }
        }
        /// <summary>
        /// Copies length bytes through a reused 2000-byte buffer, allocated on first use. A length
        /// of -1 copies until a read returns less than requested, which is how the trailing bytes
        /// of an archive are copied.
        /// </summary>
        private void CopyBytes(HybridStream source, ByteWriter target, long length, ZipArchive archive)
        {
            if (this.copyBuffer == null)
            {
                this.copyBuffer = new byte[2000];
            }
            long remaining = length;
            int read = 0;
            while (remaining != 0L)
            {
                // With an archive given, each chunk first checks IsEncrypted and stops copying
                // when it is true, then calls WaitTimeout(0); callers passing null copy
                // unconditionally.
                if (archive != null)
                {
                    if (archive.IsEncrypted())
                    {
                        break;
                    }
                    archive.WaitTimeout(0);
                }
                // Example: 4500 bytes go as chunks of 2000, 2000 and 500; any negative length
                // always asks for 2000.
                int chunk = (remaining > 2000L || remaining <= -1L) ? 2000 : (int)remaining;
                read = source.ReadBytes(this.copyBuffer, 0, chunk);
                target.Write(this.copyBuffer, 0, read);
                // A short read ends the copy, so a source that runs out early stops without error.
                remaining = (read == chunk) ? remaining - (long)chunk : 0L;
            }
        }
        /// <summary>
        /// Rewrites the archive without the entries flagged in remove, which must have one flag per
        /// entry; archive must not be null. Works only on a random-access file with a path, and
        /// leaves the object reading the new file.
        /// </summary>
        public void RemoveEntries(bool[] remove, ZipArchive archive)
        {
            if (!this.ArchiveStream.HasRandomAccess())
            {
                throw new IOException("Delete is not currently supported for in-memory archives.");
            }
            // All output goes to a temporary file; the original is untouched until the final swap,
            // so an early return leaves it intact.
            FileHandle tempFile = FileHandle.CreateDefaultPair("ipwz", "tmp");
            ByteWriter output = new ByteWriter(tempFile);
            this.ArchiveStream.Seek(0L);
            long[] newOffsets = new long[this.Entries.Length];
            long position = 0L;
            int keptCount = 0;
            for (int index = 0; index < this.Entries.Length; index++)
            {
                // Entry length is the gap to the next entry's local header, or to the central
                // directory for the last one. This assumes entries are stored in directory order
                // and back to back from offset 0, since the stream is read sequentially from 0.
                long entryLength;
                if (index == this.Entries.Length - 1)
                {
                    entryLength = this.CentralDirectoryOffset - this.Entries[index].GetFileSize();
                }
                else
                {
                    entryLength = this.Entries[index + 1].GetFileSize() - this.Entries[index].GetFileSize();
                }
                if (!remove[index])
                {
                    keptCount++;
                    this.CopyBytes(this.ArchiveStream, output, entryLength, archive);
                    // When IsEncrypted becomes true, CopyBytes stops early; the partial temporary
                    // file is closed and deleted and nothing is changed.
                    if (archive.IsEncrypted())
                    {
                        output.Close();
                        tempFile.TryDelete();
                        return;
                    }
                    newOffsets[index] = position;
                    position += entryLength;
                }
                else
                {
                    // Skip takes an int, so removed data is skipped in steps of 1,000,000,000
                    // bytes; 2,500,000,000 becomes two full steps and a final 500,000,000.
                    long skipLength = entryLength;
                    int step = 1000000000;
                    while (skipLength > (long)step)
                    {
                        this.ArchiveStream.Skip(step);
                        skipLength -= (long)step;
                    }
                    this.ArchiveStream.Skip((int)skipLength);
                }
            }
            // The data loop leaves the stream at the old central directory, which is walked header
            // by header, keeping headers of retained entries with updated offsets and Zip64 data.
            int directorySize = 0;
            for (int index = 0; index < this.Entries.Length; index++)
            {
                long headerOffset = this.ArchiveStream.GetPosition();
                this.ArchiveStream.Seek(headerOffset + 28L);
                int nameLength = this.ReadShort();
                this.ArchiveStream.Seek(headerOffset + 32L);
                int commentLength = this.ReadShort();
                this.ArchiveStream.Seek(headerOffset + 30L);
                int extraLength = this.ReadShort();
                // Stored sizes: 4294967295 marks a value kept in the Zip64 block.
                this.ArchiveStream.Seek(headerOffset + 20L);
                long storedCompressed = (long)this.ReadInt() & 4294967295L;
                long storedUncompressed = (long)this.ReadInt() & 4294967295L;
                // The lengths and stored sizes are peeked first; the stream returns to the header
                // start so it can be copied in pieces.
                this.ArchiveStream.Seek(headerOffset);
                if (remove[index])
                {
                    // A removed header is skipped whole: the fixed 46 bytes plus its name, comment
                    // and extra data.
                    this.ArchiveStream.Skip(46);
                    this.ArchiveStream.Skip(nameLength + commentLength + extraLength);
                }
                else
                {
                    // Zip64 space is 8 bytes per value that needs it plus a 4-byte field header. A
                    // size stored as the saturated marker still needs a value, because the copied
                    // header keeps that marker. Example: only the compressed size too large gives
                    // 8 + 4 = 12.
                    int zip64Length = 0;
                    if (this.Entries[index].GetDataOffset() > ZipConstants.Zip32MaxSize || storedCompressed == 4294967295L)
                    {
                        zip64Length += 8;
                    }
                    if (this.Entries[index].GetCheckpoint() > ZipConstants.Zip32MaxSize || storedUncompressed == 4294967295L)
                    {
                        zip64Length += 8;
                    }
                    if (newOffsets[index] > ZipConstants.Zip32MaxSize)
                    {
                        zip64Length += 8;
                    }
                    if (zip64Length > 0)
                    {
                        zip64Length += 4;
                    }
                    // Copies the first 30 header bytes, through the name length, then writes the
                    // new extra length in place of the old one.
                    this.CopyBytes(this.ArchiveStream, output, 30L, null);
                    this.WriteLittleEndian(output, zip64Length + this.Entries[index].GetExtraData().Length, 2);
                    this.ArchiveStream.Skip(2);
                    // Copies comment length, disk start, internal and external attributes (10
                    // bytes), then writes the new local header offset, saturated when it no longer
                    // fits in 32 bits.
                    this.CopyBytes(this.ArchiveStream, output, 10L, null);
                    if (newOffsets[index] > ZipConstants.Zip32MaxSize)
                    {
                        this.WriteLittleEndian(output, -1L, 4);
                    }
                    else
                    {
                        this.WriteLittleEndian(output, newOffsets[index], 4);
                    }
                    this.ArchiveStream.Skip(4);
                    this.CopyBytes(this.ArchiveStream, output, (long)nameLength, null);
                    // The rebuilt Zip64 field keeps the standard order: uncompressed size,
                    // compressed size, offset; its size excludes the 4-byte header.
                    if (zip64Length > 0)
                    {
                        this.WriteLittleEndian(output, 1L, 2);
                        this.WriteLittleEndian(output, zip64Length - 4, 2);
                        if (this.Entries[index].GetCheckpoint() > ZipConstants.Zip32MaxSize || storedUncompressed == 4294967295L)
                        {
                            this.WriteLittleEndian(output, this.Entries[index].GetCheckpoint(), 8);
                        }
                        if (this.Entries[index].GetDataOffset() > ZipConstants.Zip32MaxSize || storedCompressed == 4294967295L)
                        {
                            this.WriteLittleEndian(output, this.Entries[index].GetDataOffset(), 8);
                        }
                        if (newOffsets[index] > ZipConstants.Zip32MaxSize)
                        {
                            this.WriteLittleEndian(output, newOffsets[index], 8);
                        }
                    }
                    // GetExtraData no longer holds a Zip64 field when UseZip64 was set while
                    // reading, since ApplyZip64ExtraData stripped it, so the field is not
                    // duplicated.
                    output.WriteAll(this.Entries[index].GetExtraData());
                    this.ArchiveStream.Skip(extraLength);
                    this.CopyBytes(this.ArchiveStream, output, (long)commentLength, null);
                    // directorySize counts every written byte of kept headers; it feeds both the
                    // trailer sizes and the Zip64 end-record offset.
                    directorySize += 46 + nameLength + commentLength + this.Entries[index].GetExtraData().Length + zip64Length;
                }
            }
            // For Zip64 archives the old Zip64 end record and locator follow the directory: the 24
            // fixed bytes are copied, the two counts, directory size and directory offset are
            // rewritten, and 32 old bytes are skipped.
            if (this.UseZip64)
            {
                this.CopyBytes(this.ArchiveStream, output, 24L, null);
                this.WriteLittleEndian(output, keptCount, 8);
                this.WriteLittleEndian(output, keptCount, 8);
                this.WriteLittleEndian(output, directorySize, 8);
                this.WriteLittleEndian(output, position, 8);
                this.ArchiveStream.Skip(32);
                this.CopyBytes(this.ArchiveStream, output, 8L, null);
                // The Zip64 end record now starts right after the new directory, so the locator
                // points at position plus directorySize.
                this.WriteLittleEndian(output, position + (long)directorySize, 8);
                this.ArchiveStream.Skip(8);
                this.CopyBytes(this.ArchiveStream, output, 4L, null);
            }
            // The end record keeps its signature and disk numbers, then gets the new counts, size
            // and offset; 12 old bytes are skipped and the rest, the comment length and comment,
            // is copied as is.
            this.CopyBytes(this.ArchiveStream, output, 8L, null);
            // Counts above 65534 are written as 65535, which ReadCentralDirectory treats as a
            // pointer to the Zip64 count.
            int recordCount = keptCount <= 65534 ? keptCount : 65535;
            for (int i = 0; i < 2; i++)
            {
                this.WriteLittleEndian(output, recordCount, 2);
            }
            this.WriteLittleEndian(output, directorySize, 4);
            // Zip64 archives always store the saturated offset here, so readers take the real
            // offset from the Zip64 end record.
            if (this.UseZip64)
            {
                this.WriteLittleEndian(output, -1L, 4);
            }
            else
            {
                this.WriteLittleEndian(output, position, 4);
            }
            this.ArchiveStream.Skip(12);
            this.CopyBytes(this.ArchiveStream, output, -1L, null);
            output.Close();
            // The original file is flushed and deleted before the temporary file takes its place;
            // a failed delete throws and leaves the temporary file in place.
            this.ArchiveStream.Flush();
            FileHandle archiveFile = new FileHandle(this.ArchivePath);
            if (!archiveFile.TryDelete())
            {
                throw new IOException("Unable to overwrite file " + this.ArchivePath + ".");
            }
            // archive.Close() is called here and its result picks how the temporary file replaces
            // the original.
            this.ReplaceFile(tempFile, archiveFile, archive.Close());
            // The new file is reopened and its directory reread, so Entries, offsets and UseZip64
            // describe the rewritten archive.
            this.ArchiveStream = new HybridStream(archiveFile, "r");
            this.ReadCentralDirectory();
        }
        /// <summary>
        /// Rewrites the archive, recompressing each entry flagged in replace from the matching item
        /// of entries and copying the rest unchanged, then builds a new central directory for all
        /// entries. Same preconditions and temporary-file swap as RemoveEntries.
        /// </summary>
        public void SaveEntries(bool[] replace, TrackedArrayList entries, ZipArchive archive)
        {
            if (!this.ArchiveStream.HasRandomAccess())
            {
                throw new IOException("Delete is not currently supported for in-memory archives.");
            }
            FileHandle tempFile = FileHandle.CreateDefaultPair("ipwz", "tmp");
            ByteWriter output = new ByteWriter(tempFile);
            this.ArchiveStream.Seek(0L);
            long[] newOffsets = new long[this.Entries.Length];
            long position = 0L;
            int keptCount = 0;
            for (int index = 0; index < this.Entries.Length; index++)
            {
                long entryLength;
                if (index == this.Entries.Length - 1)
                {
                    entryLength = this.CentralDirectoryOffset - this.Entries[index].GetFileSize();
                }
                else
                {
                    entryLength = this.Entries[index + 1].GetFileSize() - this.Entries[index].GetFileSize();
                }
                if (!replace[index])
                {
                    keptCount++;
                    this.CopyBytes(this.ArchiveStream, output, entryLength, archive);
                    if (archive.IsEncrypted())
                    {
                        output.Close();
                        tempFile.TryDelete();
                        return;
                    }
                    newOffsets[index] = position;
                    position += entryLength;
                }
                else
                {
                    // Replaced entries still count toward keptCount, since every entry stays in
                    // the archive.
                    keptCount++;
                    long skipLength = entryLength;
                    int step = 1000000000;
                    while (skipLength > (long)step)
                    {
                        this.ArchiveStream.Skip(step);
                        skipLength -= (long)step;
                    }
                    this.ArchiveStream.Skip((int)skipLength);
                    // Each replacement is written through a new SecureChannel over the temporary
                    // file, using the compressor from archive and this object's TextEncoding.
                    SecureChannel channel = new SecureChannel(output, archive.CreateCompressor(), this.TextEncoding);
                    channel.SetReadable(false);
                    // SetWritable(true) is called when archive.TotalBytes passes
                    // ZipConstants.Zip64OffsetThreshold or archive.Entries holds 65534 or more
                    // items.
                    if (archive.TotalBytes > ZipConstants.Zip64OffsetThreshold)
                    {
                        channel.SetWritable(true);
                    }
                    if (archive.Entries.CountItems() >= 65534)
                    {
                        channel.SetWritable(true);
                    }
                    // CompressEntry writes the replacement to output through the channel and
                    // returns the resulting entry; archive.Entries at the same index then gets
                    // DataOffset set from the written entry's TimeoutTicks.
                    ZipEntryOptions2 written = (ZipEntryOptions2)archive.CompressEntry(
                        ((TarEntry)entries.ValueAt(index)).GetEntryName(),
                        ((TarEntry)entries.ValueAt(index)).GetFullPath(),
                        ((TarEntry)entries.ValueAt(index)).GetUserId(),
                        ((TarEntry)entries.ValueAt(index)).GetUserName(),
                        ((TarEntry)entries.ValueAt(index)).GetParent(),
                        UnixTime.ToUnixTime(((TarEntry)entries.ValueAt(index)).GetSize()),
                        (IStreamCodec)channel,
                        ((TarEntry)entries.ValueAt(index)).GetEntryType(),
                        ((TarEntry)entries.ValueAt(index)).GetLinkName(),
                        ((TarEntry)entries.ValueAt(index)).IsEnabled(),
                        ((TarEntry)entries.ValueAt(index)).GetGroupId(),
                        ((TarEntry)entries.ValueAt(index)).GetContent());
                    ((TarEntry)archive.Entries.ValueAt(index)).SetDataOffset(written.GetTimeoutTicks());
                    // When Aborted is false, the written entry becomes the table entry. Its new
                    // position is advanced by the compressed data, the local header (30 bytes,
                    // name and extra, plus 20 when IsEncrypted is true), FileSize and
                    // GetWorkerCount.
                    if (!archive.Aborted)
                    {
                        this.Entries[index] = written;
                        newOffsets[index] = position;
                        position += written.GetDataOffset();
                        position += (long)(30 + this.EncodeName(this.Entries[index].GetPassword()).Length + this.Entries[index].GetExtraData().Length + (this.Entries[index].IsEncrypted() ? 20 : 0));
                        position += written.GetFileSize();
                        position += written.GetWorkerCount();
                    }
                }
            }
            // Unlike RemoveEntries, every central header is generated from the entries, not
            // copied, while the old headers are read only to move the source stream past them.
            int directorySize = 0;
            for (int index = 0; index < this.Entries.Length; index++)
            {
                ZipEntryOptions2 entry = this.Entries[index];
                int zip64Length = 0;
                int method = entry.GetEffectiveMethod();
                // Version needed fills both the version-made-by and version-needed fields.
                this.WriteInt(33639248, output);
                this.WriteShort(entry.GetVersionNeeded(), output);
                this.WriteShort(entry.GetVersionNeeded(), output);
                // GetFlags keeps stored general flags when present, or derives bit 0 from
                // IsStreamed.
                this.WriteShort(this.GetFlags(entry), output);
                this.WriteShort((short)method, output);
                this.WriteInt(entry.GetDosTimestamp(), output);
                // The cast keeps the low 32 bits of the CRC held in TimeoutTicks.
                this.WriteInt((int)entry.GetTimeoutTicks(), output);
                long compressedSize = entry.GetDataOffset();
                // A size over ZipConstants.Zip32MaxSize is written as -1, the saturated marker,
                // and reserves 8 bytes of Zip64 data.
                if (compressedSize > ZipConstants.Zip32MaxSize)
                {
                    this.WriteInt(-1, output);
                    zip64Length += 8;
                }
                else
                {
                    this.WriteInt((int)compressedSize, output);
                }
                long uncompressedSize = entry.GetCheckpoint();
                if (uncompressedSize > ZipConstants.Zip32MaxSize)
                {
                    this.WriteInt(-1, output);
                    zip64Length += 8;
                }
                else
                {
                    this.WriteInt((int)uncompressedSize, output);
                }
                if (newOffsets[index] > ZipConstants.Zip32MaxSize)
                {
                    zip64Length += 8;
                }
                if (zip64Length > 0)
                {
                    zip64Length += 4;
                }
                // The name bytes come from EncodeName(entry.GetPassword()), the same bytes counted
                // for the local header position above.
                byte[] name = this.EncodeName(entry.GetPassword());
                this.WriteShort(name.Length, output);
                byte[] extra = entry.GetExtraData();
                this.WriteShort(extra.Length + zip64Length, output);
                byte[] comment = this.EncodeName(entry.GetLabel());
                this.WriteShort(comment.Length, output);
                // Disk start is always 0, and internal attributes are 1 when GetUsesUtf8 is true
                // and 0 otherwise.
                this.WriteShort(0, output);
                this.WriteShort(entry.GetUsesUtf8() ? 1 : 0, output);
                // A name ending in "/" per ValueEndsWith must have bit 16 set in GeneralFlags,
                // which holds the external attributes; otherwise the rewrite aborts before the
                // swap.
                if (SetOfAttributeValues.ValueEndsWith(entry.GetPassword(), "/", 238, '×') && (entry.GetGeneralFlags() & 16) == 0)
                {
                    throw new IOException("Mismatch in directory attribute.");
                }
                this.WriteInt(entry.GetGeneralFlags(), output);
                if (newOffsets[index] > ZipConstants.Zip32MaxSize)
                {
                    this.WriteInt(-1, output);
                }
                else
                {
                    this.WriteInt((int)newOffsets[index], output);
                }
                output.Write(name, 0, name.Length);
                // The old header is measured at offsets 28, 30 and 32 and the stream is moved past
                // its 46 bytes, name, extra data and comment. Since entry counts match, this
                // leaves the source at the trailer records copied below.
                long headerOffset = this.ArchiveStream.GetPosition();
                this.ArchiveStream.Seek(headerOffset + 28L);
                int nameLength = this.ReadShort();
                this.ArchiveStream.Seek(headerOffset + 32L);
                int commentLength = this.ReadShort();
                this.ArchiveStream.Seek(headerOffset + 30L);
                int extraLength = this.ReadShort();
                this.ArchiveStream.Seek(headerOffset + 42L);
                this.ArchiveStream.Skip(4);
                this.ArchiveStream.Skip(nameLength);
                if (zip64Length > 0)
                {
                    this.WriteLittleEndian(output, 1L, 2);
                    this.WriteLittleEndian(output, zip64Length - 4, 2);
                    if (this.Entries[index].GetCheckpoint() > ZipConstants.Zip32MaxSize)
                    {
                        this.WriteLittleEndian(output, this.Entries[index].GetCheckpoint(), 8);
                    }
                    if (this.Entries[index].GetDataOffset() > ZipConstants.Zip32MaxSize)
                    {
                        this.WriteLittleEndian(output, this.Entries[index].GetDataOffset(), 8);
                    }
                    if (newOffsets[index] > ZipConstants.Zip32MaxSize)
                    {
                        this.WriteLittleEndian(output, newOffsets[index], 8);
                    }
                }
                // The entry's own extra data follows the rebuilt Zip64 field, and the comment
                // comes last, matching the header layout.
                output.WriteAll(this.Entries[index].GetExtraData());
                this.ArchiveStream.Skip(extraLength);
                this.ArchiveStream.Skip(commentLength);
                output.Write(comment, 0, comment.Length);
                directorySize += 46 + name.Length + comment.Length + this.Entries[index].GetExtraData().Length + zip64Length;
            }
            // Trailer handling matches RemoveEntries: counts, directory size, directory start and
            // the locator offset are rewritten, and the remaining bytes are copied.
            if (this.UseZip64)
            {
                this.CopyBytes(this.ArchiveStream, output, 24L, null);
                this.WriteLittleEndian(output, keptCount, 8);
                this.WriteLittleEndian(output, keptCount, 8);
                this.WriteLittleEndian(output, directorySize, 8);
                this.WriteLittleEndian(output, position, 8);
                this.ArchiveStream.Skip(32);
                this.CopyBytes(this.ArchiveStream, output, 8L, null);
                this.WriteLittleEndian(output, position + (long)directorySize, 8);
                this.ArchiveStream.Skip(8);
                this.CopyBytes(this.ArchiveStream, output, 4L, null);
            }
            this.CopyBytes(this.ArchiveStream, output, 8L, null);
            int recordCount = keptCount <= 65534 ? keptCount : 65535;
            for (int i = 0; i < 2; i++)
            {
                this.WriteLittleEndian(output, recordCount, 2);
            }
            this.WriteLittleEndian(output, directorySize, 4);
            if (this.UseZip64)
            {
                this.WriteLittleEndian(output, -1L, 4);
            }
            else
            {
                this.WriteLittleEndian(output, position, 4);
            }
            this.ArchiveStream.Skip(12);
            this.CopyBytes(this.ArchiveStream, output, -1L, null);
            output.Close();
            this.ArchiveStream.Flush();
            FileHandle archiveFile = new FileHandle(this.ArchivePath);
            if (!archiveFile.TryDelete())
            {
                throw new IOException("Unable to overwrite file " + this.ArchivePath + ".");
            }
            this.ReplaceFile(tempFile, archiveFile, archive.Close());
            this.ArchiveStream = new HybridStream(archiveFile, "r");
            this.ReadCentralDirectory();
        }
        /// <summary>
        /// Without copyAndDelete, TryCopyTo is called on the temporary file; otherwise it is copied
        /// with BitBuffer.CopyFile and then removed with NodeBase.DeleteTemporaryFile.
        /// </summary>
        private void ReplaceFile(FileHandle source, FileHandle target, bool copyAndDelete)
        {
            if (!copyAndDelete)
            {
                source.TryCopyTo(target);
            }
            else
            {
                BitBuffer.CopyFile(source.GetDisplayPath(), target.GetDisplayPath(), true, 'ˠ', 700);
                NodeBase.DeleteTemporaryFile(source.GetDisplayPath(), 643, 731);
            }
        }
        /// <summary>
        /// Returns the flags stored on the entry unless they are -1, in which case only bit 0 is
        /// set, from IsStreamed.
        /// </summary>
        private int GetFlags(ZipEntryOptions2 entry)
        {
            if (entry.GetFileAttributes() != -1)
            {
                return entry.GetFileAttributes();
            }
            int flags = 0;
            if (entry.IsStreamed())
            {
                flags |= 1;
            }
            return flags;
        }
        /// <summary>
        /// Writes the low 16 bits, low byte first: 513 is written as 1 then 2. Higher bits are
        /// dropped.
        /// </summary>
        protected internal void WriteShort(int value, ByteWriter output)
        {
            output.WriteByte((int)((byte)value));
            output.WriteByte((int)((byte)(value >> 8)));
        }
        protected internal void WriteInt(int value, ByteWriter output)
        {
            this.WriteShort(value, output);
            this.WriteShort(value >> 16, output);
        }
        /// <summary>
        /// Splits the value into two ints and writes the low half first, giving 8 little-endian
        /// bytes.
        /// </summary>
        protected internal void WriteLong(long value, ByteWriter output)
        {
            this.WriteInt((int)value, output);
            this.WriteInt((int)(value >> 32), output);
        }
        /// <summary>
        /// Encodes with the default encoding when TextEncoding counts as empty, else with the named
        /// encoding; encoding errors become an IOException naming the encoding.
        /// </summary>
        private byte[] EncodeName(string name)
        {
            try
            {
                if (StringMatcher.StringEquals(this.TextEncoding, "", 'ɾ', 'ɪ'))
                {
                    return PemConverter.EncodeDefault(name);
                }
                return PemConverter.EncodeWithName(name, this.TextEncoding);
            }
            catch (CodecException)
            {
                throw new IOException("Invalid encoding " + this.TextEncoding + ".");
            }
        }
        /// <summary>
        /// Returns a stream of the decoded contents of the entry at index. It validates the local
        /// header, limits reading to the compressed bytes, adds decryption for encrypted entries
        /// and decompression for the entry's method, with a CRC check at the top.
        /// </summary>
        public ByteSink OpenEntryStream(int index)
        {
            if (this.Entries == null)
            {
                throw new CodecException(199, "Zip file has closed");
            }
            ZipEntryOptions2 entry = this.GetEntry(index);
            // ValidateLocalHeader moves the shared ArchiveStream and can throw through ReportError
            // before any stream is built.
            long dataOffset = this.ValidateLocalHeader(entry, index);
            int method = entry.GetCompressionMethod();
            // The segment covers DataOffset bytes starting at dataOffset, so decoders cannot read
            // past the entry's compressed data.
            ByteSink stream = new SegmentStream(this.ArchiveStream, dataOffset, entry.GetDataOffset());
            // IsStreamed reflects the encryption bit read from the central header; an empty
            // Password fails with code 105 here.
            if (entry.IsStreamed())
            {
                if (this.Password.Length == 0)
                {
                    throw new CodecException(105, "A password is required, but was not supplied.");
                }
                // AES entries share the Encryption object created while reading the directory;
                // entries with IsAesPending use WinZipAesStream; all others use DecryptStream with
                // the CRC and DOS time.
                if (entry.IsAesEncrypted())
                {
                    stream = new AesDecryptStream(stream, this.Password, entry.GetAesStrength(), entry.GetDataOffset(), this.Encryption);
                }
                else if (entry.IsAesPending())
                {
                    stream = new WinZipAesStream(stream, this.Password, entry.GetDataOffset());
                }
                else
                {
                    stream = new DecryptStream(stream, this.Password, entry.GetTimeoutTicks(), entry.GetDosTimestamp());
                }
            }
            // CRC verification is turned off for entries where IsAesVersionTwo is true and on for
            // all others.
            bool verify = !entry.IsAesVersionTwo();
            // Method codes: 0 is passed through with only a CRC check, 8 uses Inflater, 9
            // LargeWindowInflater, 98 VendorInflater, 12 BZip2Stream; any other code throws with
            // code 199.
            switch (method)
            {
                case 0:
                    return new CrcCheckStream(stream, (int)(entry.GetTimeoutTicks() & 4294967295L), verify);
                case 8:
                    return new CompressionInputStream(stream, new Inflater(), 4096, (int)(entry.GetTimeoutTicks() & 4294967295L), verify);
                case 9:
                    return new CompressionInputStream(stream, (Inflater)new LargeWindowInflater(), 4096, (int)(entry.GetTimeoutTicks() & 4294967295L), verify);
                case 98:
                    return new CompressionInputStream(stream, (Inflater)new VendorInflater(entry.GetDataOffset()), 4096, (int)(entry.GetTimeoutTicks() & 4294967295L), verify);
                case 12:
                    return new BZip2Stream(stream, new StreamingInflater(), 4096, (int)(entry.GetTimeoutTicks() & 4294967295L), verify);
                default:
                    throw new CodecException(199, "Unsupported compression method");
            }
        }
        /// <summary>
        /// Flushes the stream unless the archive was marked saved, then drops Entries so
        /// OpenEntryStream reports the archive as closed.
        /// </summary>
        public virtual void Close2()
        {
            if (!this.state.Saved)
            {
                this.ArchiveStream.Flush();
            }
            this.Entries = null;
        }
        /// <summary>
        /// Flushes the stream, sets the saved flag and, for random-access files, records the file's
        /// last-write ticks that Refresh and HasExternalChanges compare against.
        /// </summary>
        public void MarkSaved()
        {
            this.ArchiveStream.Flush();
            this.state.Saved = true;
            if (this.ArchiveStream.HasRandomAccess())
            {
                this.state.SavedWriteTicks = new FileHandle(this.ArchivePath).GetLastWriteTicks();
            }
        }
        /// <summary>
        /// Clears the saved flag if set, otherwise flushes the stream; SavedWriteTicks goes to 0,
        /// so later comparisons with a real file's ticks report a change.
        /// </summary>
        public void Reset()
        {
            if (this.state.Saved)
            {
                this.state.Saved = false;
            }
            else
            {
                this.ArchiveStream.Flush();
            }
            this.state.SavedWriteTicks = 0L;
        }
        /// <summary>
        /// For random-access files, clears the saved flag and reopens the file, rereading the
        /// directory only when its last-write ticks differ from the recorded value.
        /// </summary>
        public void Refresh()
        {
            if (this.ArchiveStream.HasRandomAccess())
            {
                this.state.Saved = false;
                this.ArchiveStream = new HybridStream(new FileHandle(this.ArchivePath), "r");
                // Entries is cleared before rereading so a failed read leaves the object reporting
                // closed instead of serving the old table.
                if (this.state.SavedWriteTicks != new FileHandle(this.ArchivePath).GetLastWriteTicks())
                {
                    this.Entries = null;
                    try
                    {
                        this.ReadCentralDirectory();
                    }
                    catch (IOException ex)
                    {
                        this.ArchiveStream.Flush();
                        throw ex;
                    }
                }
            }
        }
        /// <summary>
        /// In-memory archives always report false; files report true whenever the last-write ticks
        /// differ from the value recorded by MarkSaved.
        /// </summary>
        public bool HasExternalChanges()
        {
            if (!this.ArchiveStream.HasRandomAccess())
            {
                return false;
            }
            return this.state.SavedWriteTicks != new FileHandle(this.ArchivePath).GetLastWriteTicks();
        }
        /// <summary>
        /// Set when the file exceeds Zip64Threshold or any directory field is saturated; decides
        /// whether ApplyZip64ExtraData runs and whether rewrites produce Zip64 trailer records.
        /// </summary>
        protected internal bool UseZip64;
        /// <summary>
        /// Created while reading the directory when an AES entry is seen, and shared by every AES
        /// decrypt stream.
        /// </summary>
        internal AesKeyDerivation Encryption;
        /// <summary>
        /// Shared cursor for every read; each method seeks it to absolute positions, so calls that
        /// read records cannot overlap.
        /// </summary>
        internal HybridStream ArchiveStream;
        /// <summary>
        /// One entry per central header, in directory order; null after Close2 or during a Refresh
        /// reread.
        /// </summary>
        internal ZipEntryOptions2[] Entries;
        /// <summary>
        /// Absolute start of the central directory, from the end record or the Zip64 end record;
        /// also the end of the last entry's data.
        /// </summary>
        internal long CentralDirectoryOffset;
        internal string TextEncoding;
        internal string Comment;
        internal string ArchivePath;
        protected internal byte[] Password;
        /// <summary>
        /// Set from the end record or the Zip64 end record; -1 until a directory is read.
        /// </summary>
        public int EntryCount;
        /// <summary>
        /// Receives every error ReportError raises and decides, through the accept array, whether
        /// it is thrown.
        /// </summary>
        private IChunkWriter handler;
        /// <summary>
        /// Working buffer for FindExtraField removal; after TakeZip64Extra it holds the extra data
        /// without the Zip64 field.
        /// </summary>
        internal byte[] ExtraData;
        /// <summary>
        /// Lazily created 2000-byte buffer reused by every CopyBytes call.
        /// </summary>
        private byte[] copyBuffer;
        /// <summary>
        /// Holds the Lenient setting, the saved flag and the recorded last-write ticks used by the
        /// save and refresh methods.
        /// </summary>
        private ZipArchiveStateHolder.ArchiveState state;
        /// <summary>
        /// Files longer than this are treated as Zip64 before their directory is read.
        /// </summary>
        internal static long Zip64Threshold = 4294967295L;
    }
}
