/*
 * Reads a ZIP archive from a path, a byte array or a ManagedStream into an array of ZipEntry2
 * records, opens decrypting and decompressing streams for single entries, and rewrites the archive
 * at archivePath without chosen entries. Every constructor ends in ReadCentralDirectory, which
 * locates the end-of-central-directory record, follows the Zip64 records when its fields are
 * saturated, then parses each central header. OpenEntryStream later checks the local header
 * against that record before stacking a SubStream, a decryption stream and a decompressor. Close
 * nulls the entries, after which OpenEntryStream fails. Suspend, Resume and ReloadIfChanged
 * release and reopen the source around a recorded KA() value.
 */
namespace App.Archiving {
    using System;
using System.IO;

internal class ZipFile
{
    public virtual void SetPasswordBytes(byte[] value)
    {
        this.passwordBytes = value;
    }

    /// <summary>
    /// Set by the path constructor for large files, by the end record when its count or offset is
    /// saturated, or by any central header holding 0xFFFFFFFF. Once true, every later entry with
    /// extra data goes through ApplyZip64Extra, and RemoveEntries rewrites the Zip64 end records.
    /// </summary>
    protected internal bool requiresZip64 = false; // zip64 structures are in use
    private bool lenient = false;
    internal AesContext aesContext = null;
    internal ArchiveSource source;
    internal ZipEntry2[] entries;
    internal long centralDirectoryOffset = 0;
    internal string encodingName = "";
    internal string archiveComment = "";
    internal string archivePath = "";
    protected internal byte[] passwordBytes = new byte[0];
    public int EntryCountOnDisk = -1;
    /// <summary>
    /// Scratch buffer: FindExtraField with remove set replaces it with the extra data minus the
    /// removed record, and ApplyZip64Extra copies it back to the entry.
    /// </summary>
    internal byte[] extraBuffer = null;
    /// <summary>
    /// KA() value captured by Suspend and compared by HasChangedOnDisk and ReloadIfChanged; Resume
    /// resets it to 0.
    /// </summary>
    private long lastModified = 0;
    private bool suspended = false;
    private IDataReceiver receiver;
    private byte[] copyBuffer;

    public ZipFile(IDataReceiver receiver)
    {
        this.receiver = receiver;
    }

    public ZipFile(string path, string encoding, IDataReceiver receiver, bool lenient) : this(receiver)
    {
        this.lenient = lenient;
        this.encodingName = encoding;
        this.archivePath = path;
        ArchiveFile file = new ArchiveFile (path);
        if (file.KT() > ZipFile.Zip64Threshold)
            this.requiresZip64 = true;
        this.source = new ArchiveSource (file, "r");
        // If parsing fails, the source is released with uQ before the exception propagates.
        try {
            this.ReadCentralDirectory();
        } catch (Exception exc) {
            this.source.uQ();
            throw exc;
        }
    }

    public ZipFile(byte[] data, string encoding, IDataReceiver receiver, bool lenient) : this(receiver)
    {
        this.lenient = lenient;
        this.encodingName = encoding;
        this.archivePath = "";
        this.source = new ArchiveSource (data);
        this.ReadCentralDirectory();
    }

    public ZipFile(ManagedStream stream, string encoding, IDataReceiver receiver, bool lenient) : this(receiver)
    {
        this.lenient = lenient;
        this.encodingName = encoding;
        this.archivePath = "";
        this.source = new ArchiveSource (stream);
        this.ReadCentralDirectory();
    }

    /// <summary>
    /// Builds the value from the highest byte down, so the byte at offset ends up lowest: bytes 34
    /// 12 give 0x1234. The result is not masked, so an 8-byte value with its top bit set comes back
    /// negative.
    /// </summary>
    private static long ReadLittleEndian (byte[] data, int offset, int length)
    {
        long _retval_;
        if (offset > data.Length - (length - 1))
            throw new System.IO.IOException("Internal out of bounds error " +
                "in ParseLeShort.");
        long result = 0;
        for (int i = length - 1; i >= 0; i--)
            result = (result << 8) | (data[offset + i] & 0xFFL);
        _retval_ = result;
        return _retval_;
    }

    public static int ReadLeUInt16 (byte[] data, int offset)
    {
        int _retval_ = (int) ReadLittleEndian(data, offset, 2);
        return _retval_;
    }

    public static long ReadLeUInt64 (byte[] data, int offset)
    {
        long _retval_ = ReadLittleEndian(data, offset, 8);
        return _retval_;
    }

    internal int ReadByteValue()
    {
        int _retval_ = this.source.um() & 0xff;
        return _retval_;
    }

    internal int ReadUInt16()
    {
        // C# evaluates operands left to right, so the first byte read is the low byte.
        int _retval_ = ReadByteValue() | ReadByteValue() << 8;
        return _retval_;
    }

    internal int ReadUInt32()
    {
        // Returns int, so a value of 0x80000000 or more comes back negative; callers mask with
        // 0xffFFffffL to get the unsigned length or offset.
        int _retval_ = ReadUInt16() | ReadUInt16() << 16;
        return _retval_;
    }

    internal long ReadUInt64()
    {
        // Each half is masked before combining, so a negative low word cannot set the upper 32
        // bits.
        long _retval_ = ReadUInt32() & 0xFFFFffffL 
            | (ReadUInt32() & 0xFFFFffffL) << 32;
        return (_retval_);
    }
    
    internal string ReadEncodedString(int length)
    {
        byte[] b = new byte[length];
        this.source.E(b, 0, b.Length);
        // An empty encodingName selects StringUtil2.jE; any other name goes to StringUtil2.jc
        // together with that name.
        string _retval_ = this.encodingName.Equals("")
            ? StringUtil2.jE(b)
            : StringUtil2.jc(b, this.encodingName);
        return _retval_;
    }

    internal void ReadZip64EndOfCentralDirectory(long endOfCentralDirectory)
    {
        // Starts one past endOfCentralDirectory - 20, so the first decrement tries the 20 bytes
        // directly before the end record. If the locator signature is not there, the search steps
        // back one byte at a time until it matches or goes out of range.
        long offset = endOfCentralDirectory - 20 + 1;
        // find the Zip64 end of central directory locator
        do
        {
            offset --;
            // Uses the same 65557-byte limit as ReadCentralDirectory.
            if (offset < 0 ||
                this.source.Kz() - offset > 65557)
            {
                throw new ProviderException(101, 
                    "The central directory was not found.");
            }
            this.source.KK(offset);
        } while (ReadUInt32() != 0x07064b50);

        // shouldn't get any large zips spread over multiple disks
        if (ReadUInt32() != 0)
            throw new ProviderException(101,
                "Archives spanning multiple disks are not supported.");
        // get the position of the Zip64 end of central directory record
        long eocd64pos = ReadUInt64();
        // The total disk count must be 1 unless lenient is set. The check just before already
        // required the Zip64 record to be on disk 0.
        if (!this.lenient && ReadUInt32() != 1)
            throw new ProviderException(101, 
                "Archives spanning multiple disks are not supported.");
        // read the Zip64 EOCD
        this.source.KK(eocd64pos);
        int tmp = ReadUInt32();
        if (tmp != 0x06064b50)
            throw new ProviderException(101,
                "The Zip64 central directory was not found.");

        long sizeofCD64_EOCD = ReadUInt64();
        int versionMadeBy = ReadUInt16();
        int versionNeeded = ReadUInt16();
        // lenient also skips this version check; 45 is the highest version accepted otherwise.
        if (!this.lenient && versionNeeded > 45)
            throw new ProviderException(101, 
                "The archive was created using an unsupported version of Zip.");
        // Reads both 4-byte disk numbers as one 8-byte value, so either one being nonzero is
        // rejected.
        long numberDisk = ReadUInt64();
        if (numberDisk != 0)
            throw new ProviderException(101, 
                "Archives spanning multiple disks are not supported.");
        // central dir entry count
        long cdCount = ReadUInt64();
        // Only the total count is kept; the on-this-disk count before it is read past. The 46-byte
        // floor caps the count at Kz() / 46 (100 entries when Kz() is 4600) before the count sizes
        // the entries array.
        long centralDirCount = ReadUInt64();
        // every central directory header takes at least 46 bytes
        if (centralDirCount < 0 
            || centralDirCount > int.MaxValue
            || centralDirCount > this.source.Kz() / 46)
            throw new ProviderException(101, 
                "Invalid entry count in the Zip64 central directory.");
        // entry count
        this.EntryCountOnDisk = (int) centralDirCount;

        // The directory size is read only to get past it. The offset that follows replaces the
        // 32-bit one from the end record.
        sizeofCD64_EOCD = ReadUInt64();
        this.centralDirectoryOffset = ReadUInt64();
        
    }

    private byte[] ReadZip64Extra()
    {
        byte[] _retval_ = this.FindExtraField(this.extraBuffer, 1, true);
        return _retval_;
    }

    /// <summary>
    /// Walks records made of a 2-byte tag, a 2-byte size and that many bytes. An empty input
    /// returns an empty array. A record header or body that runs past the end throws error 101.
    /// With remove set, the match is cut out into extraBuffer whatever array was passed in: for a
    /// 31-byte input holding a 16-byte tag-1 record followed by a 7-byte record, extraBuffer
    /// becomes just the last 11 bytes.
    /// </summary>
    private byte[] FindExtraField (byte[] extra, int tag, bool remove)
    {
        byte[] _retval_;

        if (extra.Length == 0)
            _retval_ = new byte[0];
        else 
        {
            if (extra.Length < 4)
                throw new ProviderException(101, 
                    "Invalid format for extra data.");
            for (int index = 0; true; )
            {
                // Reaching the end exactly without a match returns an empty array and, when remove
                // is set, leaves extraBuffer as it was.
                if (index == extra.Length)
                    return new byte[0];
                if (extra.Length < index + 4)
                    throw new ProviderException(101, 
                        "Invalid format for extra data.");
                int fieldTag = ReadLeUInt16(extra, index);
                int distance = ReadLeUInt16(extra, index + 2);
                if (fieldTag != tag)
                {
                    index += 4 + distance;
                }
                else 
                {
                    byte[] b = new byte[distance];
                    if (index + 4 + distance > extra.Length)
                        throw new ProviderException(101, 
                            "Unexpected end to extra data.");
                    Clock.A(extra, index + 4, b, 0, b.Length);
                    if (!remove)
                        return b;
                    this.extraBuffer = new byte[extra.Length - (b.Length + 4)];
                    Clock.A(extra, 0, this.extraBuffer, 0, index);
                    Clock.A(extra, index + 4 + b.Length, this.extraBuffer, index, 
                        this.extraBuffer.Length - index);
                    return b;
                }
            }
        }
        return (_retval_);
    }

    /// <summary>
    /// Takes the tag-1 record out of the entry's extra data, so the entry keeps only the rest. Only
    /// fields whose 32-bit value is 0xFFFFFFFF are filled, in the fixed order uncompressed size,
    /// compressed size, local header offset. If only the offset is saturated, its value comes from
    /// bytes 0–7. A saturated field with no tag-1 record makes ReadLittleEndian throw an
    /// IOException.
    /// </summary>
    private void ApplyZip64Extra (ZipEntry2 entry)
    {
            this.extraBuffer = entry.GetExtraData();
            byte[] var = this.ReadZip64Extra();
            entry.SetExtraData(this.extraBuffer);
            // Any tag-1 record marks the entry Zip64, even when no field is saturated.
            if (var.Length > 0)
                entry.SetUseZip64(true);
            int offset = 0;
            if (entry.GetUncompressedSize() == 0xFFFFffffL)
            {
                entry.SetUncompressedSize(ReadLeUInt64(var, offset));
                offset += 8;
            }
            if (entry.GetCompressedSize() == 0xFFFFffffL)
            {
                entry.SetCompressedSize(ReadLeUInt64(var, offset));
                offset += 8;
            }
            if (entry.GetLocalHeaderOffset() == 0xFFFFffffL)
            {
                entry.SetLocalHeaderOffset(ReadLeUInt64(var, offset));
                offset += 8;
            }
    }

    /// <summary>
    /// The local Zip64 record must hold exactly two 8-byte values, uncompressed size then
    /// compressed size; any other length throws error 101, and a missing record makes the first
    /// read throw an IOException. Only the two sizes are set on the returned entry, and extraBuffer
    /// is left holding the rest of the local extra data.
    /// </summary>
    private ZipEntry2 ParseLocalZip64Extra (byte[] extra)
    {
        ZipEntry2 _retval_ = new ZipEntry2 ("dummy");    // Dummy entry just used to hold values
        this.extraBuffer = extra;
        byte[] zip64Extra = this.ReadZip64Extra();
        int offset = 0;
        _retval_.SetUncompressedSize(ReadLeUInt64(zip64Extra, offset));
        offset += 8;
        _retval_.SetCompressedSize(ReadLeUInt64(zip64Extra, offset));
        offset += 8;

        // Just a check to ensure we read the correct number of bytes
        if (offset != zip64Extra.Length)
        {
            throw new ProviderException(101, "Invalid Zip64 Local Extra " 
                + "Data Header. [" + offset + "]");
        }
        return _retval_;
    }

    internal void ReadCentralDirectory()
    {
        // find end of central dir
        long offset = this.source.Kz() - 22;
        // Starts at Kz() - 22, where a record with no comment would begin, and steps back one byte
        // per try; offset-- passes the current value before decrementing. The search gives up when
        // offset goes negative or Kz() - offset exceeds 65557, which is the 22-byte record plus
        // the longest comment a 16-bit length allows (65535).
        do
        {
            if (offset < 0
                || this.source.Kz() - offset > 65557)
                throw new ProviderException(101, 
                    "The central directory was not found.");
            this.source.KK(offset--);
        } while (ReadUInt32() != 0x06054b50);

        // Subtracting the 4 signature bytes gives the record start that the offsets +10, +16 and
        // +20 below are measured from.
        long eocdpos = this.source.Kv() - 4;

        // shouldn't be any large zips spread over multipe disks
        if (this.ReadUInt16() != 0)
            throw new ProviderException(101,
                "Archives spanning multiple disks are not supported.");


        // offset eocd+10 contains the number of zip entries
        this.source.KK(eocdpos + 10);
        // Only the 16-bit total entry count at +10 is kept. A value of 0xFFFF there, or 0xFFFFFFFF
        // as the directory offset at +16, sends parsing through the Zip64 records, which overwrite
        // both values.
        this.EntryCountOnDisk = this.ReadUInt16();
        // offset eocd+16 contains the location of the central dir 
        // - may be -1 of its a zip64
        this.source.KK(eocdpos + 16);
        this.centralDirectoryOffset = ReadUInt32() & 0xffFFffffL;
        if (this.centralDirectoryOffset == 0xffFFffffL || this.EntryCountOnDisk == 0xffFF)
        {
            this.requiresZip64 = true;
            this.ReadZip64EndOfCentralDirectory(eocdpos);
        }

        // The comment length at +20 is read after the Zip64 branch, which reads elsewhere in the
        // source, so the offset is set again first.
        this.source.KK(eocdpos + 20);
        int n = this.ReadUInt16();
        if (n > 0)
            this.archiveComment = ReadEncodedString(n);

        this.source.KK(this.centralDirectoryOffset);
        // The array is sized from the count before any header is read. A count larger than the
        // headers present fails the signature check at the first missing header.
        this.entries = new ZipEntry2 [this.EntryCountOnDisk];

        for (int i = 0; i < this.EntryCountOnDisk; i++)
        {
            long headerStart = this.source.Kv();
            if (ReadUInt32() != 0x02014b50)
                throw new ProviderException(101, 
                    "Wrong central directory signature.");
            // Fields are taken at fixed offsets from headerStart: version needed at +6, then, in
            // order from +8, flags, method, DOS time, CRC, compressed size, uncompressed size, the
            // name, extra and comment lengths, disk, internal and external attributes. The local
            // header offset is at +42.
            this.source.KK(headerStart + 6);
            int versionNeededToExtract = ReadUInt16();
            this.source.KK(headerStart + 8);
            int flags = ReadUInt16();
            // Bit 0 of the flags marks encryption; bit 6 (value 64) is tested further down for
            // strong encryption.
            bool e = ((flags & 1) == 1);
            int cMethod = ReadUInt16();
            int dos = ReadUInt32();
            int lowCrc = ReadUInt32();
            long s = ReadUInt32() & 0xffFFffffL; // compSize
            long SS = ReadUInt32() & 0xffFFffffL; // unCompSize
            int k = ReadUInt16();
            int kk = ReadUInt16(); // extraFieldLength
            int kkk = ReadUInt16(); // fileCommentLength
            ReadUInt16(); // int diskStart
            ReadUInt16(); // int internalAttr
            int externalAttributes = ReadUInt32();

            this.source.KK(headerStart + 42);
            long localHeaderOffset = ReadUInt32() & 0xffFFffffL;
            
            // Any saturated size or offset switches the whole archive to Zip64 handling from this
            // entry on, so ApplyZip64Extra runs for this entry too.
            if (localHeaderOffset == 0xffFFffffL
                || s == 0xffFFffffL
                || SS == 0xffFFffffL)
                this.requiresZip64 = true;

            // The name at +46, the extra data and the comment are read in that order with no
            // further offset setting, which leaves the source at the next header for the following
            // pass.
            String entryName = ReadEncodedString(k);
            ZipEntry2 zipEntry = new ZipEntry2 (entryName);
            // Method 99 only marks AES; the real compression method is filled in later from the
            // 0x9901 record by ParseAesExtraData.
            if (cMethod != 99)
                zipEntry.SetCompressionMethod(cMethod);
            else
                zipEntry.SetUsesAes(true);

            zipEntry.SetCrc(lowCrc & 0xffFFffffL);
            zipEntry.SetUncompressedSize(SS);
            zipEntry.SetCompressedSize(s);
            zipEntry.SetDosTime(dos);
            zipEntry.SetIsEncrypted(e);
            zipEntry.SetGeneralPurposeFlags(flags);
            zipEntry.SetExtractVersion(versionNeededToExtract);
            zipEntry.SetExternalAttributes(externalAttributes);
            zipEntry.SetEntryIndex(i);
            // SetLocalHeaderOffset may itself mark the entry Zip64 when the value exceeds
            // ZipLimits.m. A 0xFFFFFFFF marker here is replaced by ApplyZip64Extra.
            zipEntry.SetLocalHeaderOffset(localHeaderOffset);
            if (kk > 0)
            {
                byte[] extraData = new byte[kk];
                this.source.E(extraData, 0, kk);
                zipEntry.SetExtraData(extraData);
                // Zip64 values are applied before the AES lookups below. Those lookups search the
                // local extraData array, which still holds the tag-1 record.
                if (this.requiresZip64)
                    this.ApplyZip64Extra(zipEntry);
                bool strongEncryption = ((flags & 64) != 0);
                if (strongEncryption)
                {
                    // Tag 23 is looked up without removal; a missing record gives an empty array,
                    // so ParseWinZipAesHeader is skipped.
                    byte[] b = this.FindExtraField(extraData, 23, false);
                    if (b != null && b.Length > 0)
                        zipEntry.ParseWinZipAesHeader(b);
                }
                if (zipEntry.GetUsesAes())
                {
                    // A missing 0x9901 record yields an empty array, which ParseAesExtraData
                    // rejects with an IOException because it is not 7 bytes long.
                    byte[] aesExtraData = this.FindExtraField(extraData, 0x9901, false);
                    zipEntry.ParseAesExtraData(aesExtraData);
                    // One AesContext is created on the first AES entry and passed to every
                    // AesDecryptionStream this object opens.
                    if (this.aesContext == null)
                        this.aesContext = new AesContext ();
                }
            }

            if (kkk > 0)
            {
                zipEntry.SetComment(ReadEncodedString(kkk));
            }

            entries[i] = zipEntry;
        }
    }

    public ZipEntry2 GetEntry (int index)
    {
        ZipEntry2 _retval_ = this.entries [index];
        return _retval_;
    }

    /// <summary>
    /// The ignorable flag travels in a one-element array so receiver.OnField can change it. The
    /// error is thrown only if the flag is false after the call, so the receiver's answer decides
    /// even for errors passed in as not ignorable.
    /// </summary>
    protected internal void HandleError (bool ignorable, ProviderException error, int index)
    {
        bool[] b = new bool[1];
        b[0] = ignorable;
        this.receiver.OnField(error.Kj(), 0, index, this.archivePath, b);
        if (!b[0])
            throw error;
    }

    private long ReadLocalHeader (ZipEntry2 entry, int index)
    {
        long _retval_;
        // Checks the local header at the entry's offset against the central record and returns
        // where the entry's data starts: headerStart + 30 + name length + extra length, e.g. 1000
        // + 30 + 8 + 20 = 1058. Mismatches go through HandleError, and only the DOS time mismatch
        // is passed as ignorable.
        long headerStart = entry.GetLocalHeaderOffset();
        this.source.KK(headerStart);
        if (this.ReadUInt32() != 0x04034b50)
            this.HandleError(false, new ProviderException(101,
                "Wrong local header signature"), index);
        this.source.KK(headerStart + 6);
        int x = ReadUInt16();
        if (entry.GetIsEncrypted() != ((x & 1) == 1))
            this.HandleError(false, new ProviderException(101,
                "Encryption bit mismatch"), index);
        if (entry.GetEffectiveCompressionMethod() != ReadUInt16())
            this.HandleError(false, new ProviderException(101,
                "Compression method mismatch"), index);
        long time = ReadUInt32();
        // A zero local time is accepted without comparison.
        if (time != 0L && entry.GetDosTime() != time)
            this.HandleError(true, new ProviderException(101,
                "Dos time mismatch"), index);
        this.source.KK(headerStart + 26);
        int localFileLength = ReadUInt16();
        int localExtraLen = ReadUInt16();
        long i = headerStart + 30 + localFileLength + localExtraLen;
        // offset into file data

        long s = 0; // compSize
        long SS = 0; // unCompSize
        // With flag bit 3 the CRC and sizes come after the data, so none of the local values are
        // compared.
        if ((x & 8) == 8)
        {
            // sizes and crc follow the data in a data descriptor
            _retval_ = i; //done
        } 
        else 
        {
            this.source.KK(headerStart + 14);

            if (entry.GetCrc() != (ReadUInt32() & 0xffFFffffL))
                this.HandleError(false, new ProviderException(101,
                    "CRC mismatch"), index);

            long cSize = ReadUInt32() & 0xffFFffffL;
            long unCSize = ReadUInt32() & 0xffFFffffL;

            if (cSize != 0xffFFffffL)
                s = cSize;

            if (unCSize != 0xffFFffffL)
                SS = unCSize;

            // If either size is saturated, the local extra data, which starts right after the
            // name, must carry a Zip64 record with both sizes.
            if (cSize == 0xffFFffffL || unCSize == 0xffFFffffL)
            {
                this.source.KK(headerStart + 30 + localFileLength);

                byte[] b = new byte [localExtraLen];
                for (int idx = 0; idx < localExtraLen; idx++)
                {
                    b[idx] = this.source.um();
                }

                ZipEntry2 Res = this.ParseLocalZip64Extra(b);
                s = Res.GetCompressedSize();
                SS = Res.GetUncompressedSize();
            }

            // Both sizes are compared with the central values even when only one was saturated,
            // since the Zip64 record supplies both.
            if (SS != entry.GetUncompressedSize())
                this.HandleError(false, new ProviderException(101,
                    "Decompressed size mismatch in local header"), index);

            if (s != entry.GetCompressedSize())
                this.HandleError(false, new ProviderException(101,
                    "Ccompressed size mismatch in local header"), index);
            _retval_ = i; // done
        }
        return _retval_;
    }

    /// <summary>
    /// Writes the lowest byte first, count bytes in all: 0x1234 with count 2 gives 34 12, and -1L
    /// with count 4 gives four 0xFF bytes.
    /// </summary>
    private void WriteLittleEndian (EventRecorder writer, long value, int count)
    {
        for (int index = 0; index < count; index++)
            writer.jR((int)(byte)(value >> (8 * index)));
    }

    /// <summary>
    /// Copies in chunks of at most 2000 bytes through a buffer kept for reuse, so 4500 bytes go as
    /// 2000, 2000 and 500, and a short read ends the copy. A negative count keeps copying full
    /// chunks until the first short read, which is how RemoveEntries copies the tail of the
    /// archive. When progress is given, the loop stops before the next chunk once progress.KF()
    /// returns true, and progress.jp(0) is called once per chunk.
    /// </summary>
    private void CopyBytes (ArchiveSource input, EventRecorder output, long count, ZipEngine progress)
    {
            if (this.copyBuffer == null)
                this.copyBuffer = new byte[2000];
            long n = count;
            for (int l = 0; n != 0; )
            {
                if (progress != null)
                {
                    if (progress.KF())
                        break;
                    progress.jp(0);
                }
                int i = n > 2000 || n <= -1 ? 2000 : (int) n;
                l = input.E(this.copyBuffer, 0, i);
                output.X(this.copyBuffer, 0, l);
                n = l == i ? n - i : 0;
            }
    }

    public void RemoveEntries (bool[] deleted, ZipEngine progress)
    {
        if (!this.source.Kp())
        {
            throw new System.IO.IOException(
                "Delete is not currently supported for in-memory archives.");
        }

        // The new archive is built in a temporary file and only moved over archivePath once
        // complete; deleted needs one flag per entry.
        ArchiveFile file = ArchiveFile.jw("ipwz", "tmp");
        EventRecorder mWriter = new EventRecorder (file);
        this.source.KK(0L);
        
        long[] numArray = new long [this.entries.Length];
        long SS = 0;
        long count = 0;

        long localOffset;

        // copy everything that isn't deleted
        for (int index = 0; index < this.entries.Length; index++)
        {
            // Each entry's span runs from its local header to the next entry's, and the last span
            // ends at the central directory, which assumes the entries lie in the file in
            // central-directory order. Offsets 0, 1200 and 5000 with the directory at 9000 give
            // spans of 1200, 3800 and 4000.
            if (index == entries.Length - 1)
                localOffset = centralDirectoryOffset - entries[index].GetLocalHeaderOffset();
            else
                localOffset = entries[index + 1].GetLocalHeaderOffset() - entries[index].GetLocalHeaderOffset();

            if (!deleted[index])
            {
                // counter for kept entries
                count ++;
                CopyBytes(this.source, mWriter, localOffset, progress);
                // When progress.KF() returns true, the writer is closed and file.Ku() is called
                // before returning; archivePath is not touched.
                if (progress.KF())
                {
                    mWriter.jz();
                    file.Ku();
                    return;
                }
                // numArray holds each kept entry's new local header offset, and SS is the running
                // size of kept data. With the spans above and the second entry deleted, the kept
                // entries land at 0 and 1200.
                numArray[index] = SS; // update current local header offset
                SS += localOffset;
            }
            else
            {
                long w = localOffset;
                int step = 1000000000;
                // Skipping is done in steps of at most 1,000,000,000 so each value passed to Kj
                // fits in an int.
                while (w > step)
                {
                    this.source.Kj(step);
                    w -= step;
                }
                this.source.Kj((int)w); // skipping this entry
            }
        }

        // copy the directory headers
        long cen_chunk_sz = 0;

        for (int i = 0; i < this.entries.Length; i++)
        {
            // Each pass starts at the next old central header, the first one right after the last
            // entry's data. The name, extra and comment lengths come from +28, +30 and +32, and
            // the stored sizes from +20 and +24, before returning to the header start.
            long indice = this.source.Kv();
            this.source.KK(indice + 28);
            int n1 = this.ReadUInt16();
            this.source.KK(indice + 32);
            int n2 =  this.ReadUInt16();
            this.source.KK(indice + 30);
            int n3 =  this.ReadUInt16();
            // Stored sizes: 0xFFFFFFFF marks a value kept in the Zip64 field.
            this.source.KK(indice + 20);
            long storedCompressed = this.ReadUInt32() & 0xFFFFFFFFL;
            long storedUncompressed = this.ReadUInt32() & 0xFFFFFFFFL;

            this.source.KK(indice); // rewind

            if (deleted[i])
            {
                // A deleted header is skipped whole: 46 fixed bytes plus its name, extra and
                // comment.
                this.source.Kj(46);
                this.source.Kj(n1 + n2 + n3);
            }
            else
            {
                // extraHit is the size of a new Zip64 record: 8 bytes for each field that was
                // saturated or now needs 64 bits, plus a 4-byte tag-and-size header when any field
                // is present. A large compressed size and a large offset give 8 + 8 + 4 = 20.
                int extraHit = 0;

                if (this.entries[i].GetCompressedSize() > ZipLimits.m || storedCompressed == 0xFFFFFFFFL)
                    extraHit += 8;
                if (this.entries[i].GetUncompressedSize() > ZipLimits.m || storedUncompressed == 0xFFFFFFFFL)
                    extraHit += 8;
                if (numArray[i] > ZipLimits.m)
                    extraHit += 8;

                if (extraHit > 0)
                    extraHit += 4;

                // The header is copied up to the extra length at +30, which is replaced. Bytes +32
                // to +41 (comment length, disk, internal and external attributes) are then copied,
                // and the local header offset at +42 is replaced with the new one or 0xFFFFFFFF.
                this.CopyBytes(this.source, mWriter, 30, null);
                // the extra field is rewritten from the entry's extra data,
                // preceded by a new Zip64 block when one is needed
                this.WriteLittleEndian(mWriter, extraHit + this.entries[i].GetExtraData().Length, 2);

                this.source.Kj(2);
                this.CopyBytes(this.source, mWriter, 10, null);

                if (numArray[i] > ZipLimits.m)
                    this.WriteLittleEndian(mWriter, 0xFFFFffff, 4);
                else
                    this.WriteLittleEndian(mWriter, numArray[i], 4);
                this.source.Kj(4);
                this.CopyBytes(this.source, mWriter, n1, null);
                
                if (extraHit > 0) // write the new zip64 extra
                {
                    // Values are written in the order uncompressed, compressed, offset, which is
                    // the order ApplyZip64Extra reads them.
                    this.WriteLittleEndian(mWriter, 0x0001, 2); // Header Tag
                    this.WriteLittleEndian(mWriter, extraHit - 4, 2); // Sizeof extra 

                    if (this.entries[i].GetUncompressedSize() > ZipLimits.m || storedUncompressed == 0xFFFFFFFFL)
                        this.WriteLittleEndian(mWriter, this.entries[i].GetUncompressedSize(), 8);
                    if (this.entries[i].GetCompressedSize() > ZipLimits.m || storedCompressed == 0xFFFFFFFFL)
                        this.WriteLittleEndian(mWriter, this.entries[i].GetCompressedSize(), 8);
                    if (numArray[i] > ZipLimits.m)
                        this.WriteLittleEndian(mWriter, numArray[i], 8);
                }

                // Any tag-1 record that ApplyZip64Extra took out during parsing is not written
                // again here.
                mWriter.jR(this.entries[i].GetExtraData());

                // The old extra field is skipped and the comment copied, because the extra data
                // just written comes from the entry instead.
                this.source.Kj(n3);
                this.CopyBytes(this.source, mWriter, n2, null);

                // cen_chunk_sz adds up the size of each rewritten header and becomes the directory
                // size in the end records.
                cen_chunk_sz += (46 + n1 + n2 + this.entries[i].GetExtraData().Length + 
                    extraHit);
            }
        }

            // Copies the first 24 bytes of the old Zip64 end record (signature, record size,
            // versions and disk numbers), writes the new counts, directory size and directory
            // offset, then skips the 32 old bytes they replace.
            if (requiresZip64)
            {
                // Zip64 end of central directory record up to the entry counts
                this.CopyBytes(this.source, mWriter, 24, null);

                this.WriteLittleEndian(mWriter, count, 8); // total num entry in central dir on This disk
                this.WriteLittleEndian(mWriter, count, 8); // total num entry in central dir
                this.WriteLittleEndian(mWriter, cen_chunk_sz, 8);
                this.WriteLittleEndian(mWriter, SS, 8);
                
                this.source.Kj(32); // skipping the counts, size and offset just written

                // Zip64 end of central directory locator
                this.CopyBytes(this.source, mWriter, 8, null);

                // The new Zip64 end record sits right after the new central directory, so its
                // position is SS + cen_chunk_sz.
                this.WriteLittleEndian(mWriter, SS + cen_chunk_sz, 8);
                this.source.Kj(8); // skipping the old record offset

                this.CopyBytes(this.source, mWriter, 4, null);
            }

            /***************************************************************
            *             writing the end of central dir record            *
            ***************************************************************/

            this.CopyBytes(this.source, mWriter, 8, null);

            // The 8 bytes just copied are the end record's signature and disk numbers. Kept counts
            // above 65534 are written as 65535, which ReadCentralDirectory treats as a Zip64
            // marker.
            long counterpart = count; // entry number of kept ones
            if (counterpart > 65534)
                counterpart = 65535;

            for (int i = 0; i < 2; ++ i)
            {
                // central dir entry count: on this disk, then in total
                this.WriteLittleEndian(mWriter, counterpart, 2);
            }
            this.WriteLittleEndian(mWriter, cen_chunk_sz, 4);

            // In Zip64 mode the 32-bit offset is written as 0xFFFFFFFF, which makes
            // ReadCentralDirectory take the offset from the Zip64 record.
            if (requiresZip64)
                this.WriteLittleEndian(mWriter, -1L, 4);
            else
                this.WriteLittleEndian(mWriter, SS, 4); // offset
            this.source.Kj(12); // skip the counts, size and offset

            // archiveComment below
            this.CopyBytes(this.source, mWriter, -1L, null);
            mWriter.jz();

            this.source.uQ();

            // progress.KD() chooses between copying the temporary file over the archive and
            // calling file.jn(destination). When it returns false, destination.Ku() must return
            // true or an IOException is thrown before anything is moved.
            bool overwrites = progress.KD();

            ArchiveFile destination = new ArchiveFile (this.archivePath);
            // some checks
            if (!((overwrites) ? true : destination.Ku()))
                throw new System.IO.IOException("Unable to overwrite file " + 
                    this.archivePath + ".");
            this.MoveFile (file, destination, overwrites);
            // The archive is reopened from archivePath and the directory reread, so entries and
            // offsets describe the rewritten file.
            this.source = new ArchiveSource (destination, "r");
            this.ReadCentralDirectory();
    }

    /// <summary>
    /// With copy set, the file is copied over the target with File.Copy's overwrite flag and the
    /// temporary file is deleted; otherwise from.jn(to) is used.
    /// </summary>
    private void MoveFile (ArchiveFile from, ArchiveFile to, bool copy)
    {
            if (copy)
            {
                System.IO.File.Copy (from.KB(), to.KB(), true);
                System.IO.File.Delete(from.KB());
            }
            else 
            {
                from.jn(to);
            }

    }

    public ManagedStream OpenEntryStream (int index)
    {
        ManagedStream _retval_;
        
        if (this.entries == null)
            throw new ProviderException (199, "Zip file has closed");

        ZipEntry2 ZipEntry = this.GetEntry (index);
        // ReadLocalHeader both checks the header and gives the data start. The SubStream covers
        // the compressed size from there, which for traditional encryption includes the 12-byte
        // header that TraditionalDecryptionStream consumes.
        long localData = this.ReadLocalHeader (ZipEntry, index);
        int cMethod = ZipEntry.GetCompressionMethod();
        ManagedStream _in = new SubStream (this.source, localData, ZipEntry.GetCompressedSize());
        
        // Decryption wraps the bounded stream before decompression. Mode-2 entries use
        // AesDecryptionStream with the shared aesContext, mode-1 entries use
        // AesV2DecryptionStream, and any other encrypted entry uses the traditional cipher,
        // checked against the CRC and DOS time.
        if (ZipEntry.GetIsEncrypted())
        {
            // An empty passwordBytes array counts as no password.
            if (this.passwordBytes.Length == 0)
                throw new ProviderException(105, 
                    "A password is required, but was not supplied.");
            if (ZipEntry.GetUsesAes())
            {
                _in = new AesDecryptionStream
                    (
                    _in, 
                    this.passwordBytes, 
                    ZipEntry.GetAesStrength(), 
                    ZipEntry.GetCompressedSize(), 
                    this.aesContext);
            }
            else if (ZipEntry.GetUsesLegacyAes())    
            {
                _in = new AesV2DecryptionStream (_in, this.passwordBytes, ZipEntry.GetCompressedSize());
            }
            else
            {
                _in = new TraditionalDecryptionStream 
                    (
                    _in, 
                    this.passwordBytes, 
                    ZipEntry.GetCrc(), 
                    ZipEntry.GetDosTime());
            }
        }
        
        // Only AES version 2 entries pass false here.
        bool stdCrc32 = !ZipEntry.GetUsesAesVersion2();
        // cMethod comes from GetCompressionMethod rather than the effective method, so AES entries
        // use the method from their extra data. Methods other than 0, 8, 9, 12 and 98 raise error
        // 199.
        switch (cMethod)
        {
            case 0:
                // The CRC is narrowed to int by masking, so values above 0x7FFFFFFF become
                // negative ints with the same bits.
                _retval_ = new StoredStream (_in, (int) (ZipEntry.GetCrc() & 0xffffFFFFL), stdCrc32);
                break;
            case 8:
                _retval_ = new ChecksumEntryBase
                    (
                    _in, 
                    new DeflateCodec (), 
                        4096, 
                        (int) (ZipEntry.GetCrc() & 0xffffFFFFL), 
                    stdCrc32
                    );
                break;
            case 9:
                _retval_ = new ChecksumEntryBase
                    (
                    _in, 
                    new Deflate64Codec (), 
                    4096, 
                    (int) (ZipEntry.GetCrc() & 0xffffFFFFL), 
                    stdCrc32
                    );
                break;
            case 98:
                _retval_ = new ChecksumEntryBase
                    (
                    _in, 
                    new PpmdCodec (ZipEntry.GetCompressedSize()), 
                    4096, 
                    (int) (ZipEntry.GetCrc() & 0xffffFFFFL), 
                    stdCrc32
                    );
                break;
            case 12:
                _retval_ = new Bzip2DecompressionStream
                    (
                    _in, 
                    new Bzip2Codec (), 
                    4096, 
                    (int) (ZipEntry.GetCrc() & 0xffffFFFFL), 
                    stdCrc32
                    );
                break;
            default:
                throw new ProviderException(199, 
                    "Unsupported compression method");
        }
        return _retval_;
    }

    /// <summary>
    /// After Suspend the source has already been released, so uQ is not called a second time.
    /// entries is cleared either way, which makes OpenEntryStream throw error 199.
    /// </summary>
    public virtual void Close()
    {
        if (!suspended)
            this.source.uQ();
        this.entries = null;
    }

    /// <summary>
    /// Releases the source and, when source.Kp() holds, records archivePath's KA() so
    /// HasChangedOnDisk and ReloadIfChanged can compare against it later.
    /// </summary>
    public void Suspend()
    {
        this.source.uQ();

        this.suspended = true;
        if (source.Kp ())
            this.lastModified = new ArchiveFile (this.archivePath).KA ();
    }

    /// <summary>
    /// Reopens from archivePath only for Kp() sources that were suspended. lastModified is reset
    /// even when nothing was suspended, after which HasChangedOnDisk compares against 0.
    /// </summary>
    public void Resume()
    {
        if (this.suspended)
        {
            this.suspended = false;
            if (this.source.Kp())
                this.source = new ArchiveSource (new ArchiveFile (this.archivePath), "r");
        }

        this.lastModified = 0L;
    }

    /// <summary>
    /// Reopens archivePath for every Kp() source, suspended or not, and rereads the central
    /// directory only when KA() differs from the recorded value. lastModified is not reset here. On
    /// an IOException the new source is released before rethrowing.
    /// </summary>
    public void ReloadIfChanged()
    {
        if (!this.source.Kp())
            return;

        this.suspended = false;

        ArchiveFile file = new ArchiveFile (this.archivePath);
        this.source = new ArchiveSource (file, "r");

        if (this.lastModified != new ArchiveFile (this.archivePath).KA())
        {
            this.entries = null;
            try 
            {
                this.ReadCentralDirectory();
            }
            catch (System.IO.IOException exc)
            {
                this.source.uQ();
                throw exc;
            }
        }
    }

    /// <summary>
    /// Always false when source.Kp() is false; otherwise compares archivePath's current KA() with
    /// the stored value.
    /// </summary>
    public bool HasChangedOnDisk ()
    {
        bool _retval_;

        _retval_ = !this.source.Kp() 
            ? false 
            : !(this.lastModified == new ArchiveFile(this.archivePath).KA());
        return _retval_;
    }

    /// <summary>
    /// Files whose KT() exceeds this value are treated as Zip64 by the path constructor.
    /// </summary>
    internal static long Zip64Threshold = 0xffffFFFFL;
}
}
