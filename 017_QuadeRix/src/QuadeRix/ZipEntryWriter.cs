/*
 * Writes zip entries one after another. WriteLocalHeader writes each local header with zero
 * placeholders and marks restore points on the underlying writer jyh. Write passes data through
 * CRC tracking, optional traditional encryption, WriteChunked or base.Write. CloseEntry either
 * returns to fill the placeholders or appends a data descriptor, then adds the entry to the list
 * P. FinishArchive writes one central directory record per listed entry, optional Zip64 end
 * records and the end record, then sets P to null, after which no new entries are accepted.
 * ArchiveOffset follows the bytes written so each entry knows where its header starts; MarkRestore
 * and RestoreEntries can roll the list and offset back.
 */
using System;
using System.IO;
using System.Text;

namespace QuadeRix
{

    /// <summary>This is an output stream that writes the files into a zip
    /// archive one after another.  It has a special method to start a new
    /// zip entry.  The zip entries contain information about the file name,
    /// size, compressed size, CRC, etc.
    /// It includes support for STORED and DEFLATED entries.
    /// </summary>
    internal sealed class ZipEntryWriter : ZipWriterCore, IByteWriter
    {
        public const int FlagStored = 1;
        public const int FlagDeflated = 2;
        public const int FlagTrailer = 4;
        public const int FlagFeature = 8;
        /// <summary>
        /// After InitEncryptionHeader this holds the 12-byte traditional encryption header, already
        /// encrypted. CloseEntry adds its length to the entry's compressed size.
        /// </summary>
        internal byte[] EncryptionHeader = null;
        /// <summary>
        /// Created for the first streamed AES entry and reused for later ones, so salt settings
        /// carry over from entry to entry.
        /// </summary>
        private CryptoSessionKeys aesParameters = null;
        private Crc32Calculator crc = null;
        /// <summary>
        /// Counts bytes passed to Write for the current entry, before compression or encryption.
        /// WriteLocalHeader resets it, and CloseEntry stores it with SetTicks.
        /// </summary>
        internal long EntryStart = 0;
        /// <summary>
        /// Archive offset where the next local header starts. FinishArchive does not advance it
        /// while writing the central directory, so there it also gives the directory's start.
        /// </summary>
        internal long ArchiveOffset = 0;
        /// <summary>
        /// A snapshot taken by MarkRestore and put back by RestoreEntries.
        /// </summary>
        private int restoreEntryCount = 0;
        private long restoreOffset = 0;
        /// <summary>
        /// Set through SetZip64. It selects the wider data descriptor in CloseEntry and the Zip64
        /// end records in FinishArchive, and EnsureZip64 requires it.
        /// </summary>
        private bool useZip64 = false;
        /// <summary>
        /// An encoding name that matches the empty string makes EncodeName use
        /// DataCodec.EncodeDefault.
        /// </summary>
        internal System.String encodingName = "";

        /// <summary>Set the zip file comment.</summary>
        /// <param name="comment">the comment.
        /// </param>
        public void SetCommentText(System.String comment)
        {
            // FinishArchive encodes t with EncodeName and writes it as the archive comment.
            t = comment;
        }

        /// <summary>Set the Zip64 flag for the archive.</summary>
        /// <param name="value">true for writing Zip64 records.
        /// </param>
        public void SetZip64(bool value)
        {
            useZip64 = value;
        }

        /// <summary>
        /// Builds the traditional encryption header from random bytes whose last bytes carry a
        /// check value that ZipDecryptStream2 compares against byte 11 when reading.
        /// </summary>
        private void InitEncryptionHeader(byte[] password, long crcValue, int dosTime, bool hasDataDescriptor)
        {
            base.q = new ZipCrypto(password);
            EncryptionHeader = new byte[12];
            using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                random.GetBytes(EncryptionHeader);
            }
            int i;
            if (hasDataDescriptor)
            {
                // With a data descriptor, the check byte comes from the DOS time; otherwise bytes
                // 10 and 11 come from crcValue. For example, crcValue 0x12345678 gives byte 10 =
                // 0x34 and byte 11 = 0x12. WriteLocalHeader passes entry.GetSize() here, the field
                // CloseEntry later fills with the computed CRC.
                EncryptionHeader[11] = (byte)(dosTime >> 8);
            }
            else
            {
                EncryptionHeader[10] = (byte)(crcValue >> 16);
                EncryptionHeader[11] = (byte)(crcValue >> 24);
            }
            // Each byte is encrypted with the current key byte before the keys are updated with
            // the plaintext byte. ZipDecryptStream2 updates with the decrypted byte, so both sides
            // stay in step.
            for (i = 0; i < 12; i++)
            {
                byte encrypted = (byte)(EncryptionHeader[i] ^ base.q.GetKeyStreamByte());
                base.q.UpdateKeys(EncryptionHeader[i]);
                EncryptionHeader[i] = encrypted;
            }
        }

        /// <summary>Create a new zip output stream, writing a zip
        /// archive.
        /// </summary>
        /// <param name="output">the underlying output stream.</param>
        /// <param name="encoding">the character encoding for names.</param>
        public ZipEntryWriter(IReadBuffer output, System.String encoding) : base(output)
        {
            // Starts with an empty archive comment, no open entry and an empty entry list.
            t = "";
            this.aesParameters = null;
            this.x = null;
            this.P = new UntypedList();
            crc = new Crc32Calculator();
            EntryStart = 0L;
            ArchiveOffset = 0L;
            encodingName = "";
            encodingName = encoding;
        }

        public ZipEntryWriter(IReadBuffer output, CompressorBase compressor, System.String encoding) : base(output, compressor)
        {
            t = "";
            this.aesParameters = null;
            this.x = null;
            this.P = new UntypedList();
            crc = new Crc32Calculator();
            EntryStart = 0L;
            ArchiveOffset = 0L;
            encodingName = "";
            encodingName = encoding;
            // A compressor that implements IByteChain gets this writer as its callback target.
            if (compressor is IByteChain)
            {
                ((IByteChain)compressor).SetCallbacks(this);
            }
        }

        /// <summary>Adds entries that are already in the archive.
        /// </summary>
        /// <param name="entries">the existing entries
        /// </param>
        public void AddEntries(ZipEntry[] entries)
        {
            // Existing entries are added ahead of new ones, so FinishArchive writes them into the
            // rewritten central directory with the offsets and sizes they already carry.
            for (int index = 0; index < entries.Length; index++)
            {
                this.P.Add(entries[index]);
            }
        }

        /// <summary>Set the offset at which new data is written in the archive.</summary>
        /// <param name="offset">the offset to use when computing entry positions.
        /// </param>
        public void SetOffset(long offset)
        {
            // FileBackedZipWriter passes the old central directory offset here, because new local
            // headers start where that directory was cut off.
            ArchiveOffset = offset;
        }

        private int GetGeneralPurposeFlags(ZipEntry entry)
        {
            // A key length other than -1 is returned as the whole flag value, bypassing every rule
            // below.
            if (entry.GetKeyLength() != -1)
            {
                return entry.GetKeyLength();
            }

            int flags = 0;

            // Bit 0, which zip uses to mark encrypted data, follows IsStreamed; WriteLocalHeader
            // encrypts exactly the entries for which IsStreamed is true.
            if (entry.IsStreamed())
            {
                flags |= 1;
            }

            // Bit 8 is only set when the writer can return to rewrite the header, or when the entry
            // asks for a data descriptor.
            if (jyh.CanRestore() || entry.GetHasDataDescriptor())
            {
                flags |= 8;
            }

            // For modes 8 and 9, buffer sizes 1, 2 and 6 add 6, 4 and 2 to the flags; any other
            // buffer size adds nothing.
            if (entry.GetFileMode() == 8 || entry.GetFileMode() == 9)
            {
                if (entry.GetBufferSize() == 1)
                {
                    flags |= 2 + 4;
                }
                else if (entry.GetBufferSize() == 2)
                {
                    flags |= 4;
                }
                else if (entry.GetBufferSize() == 6)
                {
                    flags |= 2;
                }
            }
            return flags;
        }

        /// <summary>Marks a restore point on the underlying writer.</summary>
        public void MarkRestore()
        {
            // Does nothing unless jyh is an ArchiveWriter3, the only writer type shown here that
            // accepts restore points.
            if (jyh is ArchiveWriter3)
            {
                ((ArchiveWriter3)jyh).MarkRestorePoint("restore");
                // Keeps the entry count and offset so that RestoreEntries can drop entries added
                // after this point.
                restoreEntryCount = (this.P != null) ? this.P.Count : 0;
                restoreOffset = ArchiveOffset;
            }
        }

        /// <summary>Returns to the restore point and rewrites the central directory.</summary>
        public void RestoreEntries()
        {
            // An entry still open is dropped without CloseEntry.
            x = null;
            if (jyh is ArchiveWriter3)
            {
                if (!((ArchiveWriter3)jyh).TryRestore("restore"))
                {
                    throw new ProtocolException(199, "Unable to restore file.");
                }
                ((ArchiveWriter3)jyh).Commit();
                if (this.P != null)
                {
                    // For example, a mark taken with 3 entries and a list now holding 5 removes
                    // entries 3 and 4; the offset returns to its marked value.
                    this.P.RemoveRange(restoreEntryCount, this.P.Count - restoreEntryCount);
                    ArchiveOffset = restoreOffset;
                }
                // The central directory and end record are then written again for the entries
                // left.
                FinishArchive();
                return;
            }
            // Without an ArchiveWriter3 no restore point can exist, so this always fails.
            throw new ProtocolException(199, "No restore point marked.");
        }

        /// <summary> Begins writing a new zip entry and writes its local header.
        /// Closes the currently open entry (if any).
        /// </summary>
        /// <param name="entry">the entry to write</param>
        public void WriteLocalHeader(ZipEntry entry)
        {
            // P is null once FinishArchive has run, so no entries can be added after that.
            if (this.P == null)
            {
                throw new ProtocolException(199, "Can't put another zip entry -- stream was finished!");
            }
            int mode = entry.GetFileMode();
            // For mode 0 the value from GetTicks is copied into the local offset before the header
            // is written.
            if (mode == 0)
            {
                entry.SetLocalOffset(entry.GetTicks());
            }
            if (this.x != null)
            {
                // Starting a new entry closes the previous one first, so its data descriptor or
                // rewritten header lands before this header.
                CloseEntry();
            }
            // The header's start offset is kept through SetUncompressedSize; FinishArchive reads
            // it back with GetUncompressedSize as the header offset.
            entry.SetUncompressedSize(ArchiveOffset);
            entry.SetFileMode(mode);
            H(67324752); // local file header signature
            T(entry.GetVersionNeededToExtract());
            T(GetGeneralPurposeFlags(entry));
            T(entry.GetVersionNeeded());
            H(entry.GetDosTime());
            // The three zeros written after this mark are placeholders that CloseEntry overwrites
            // with the CRC and sizes when it can return here.
            jyh.MarkRestorePoint("descriptor");
            H(0);
            H(0);
            H(0);
            byte[] name = EncodeName(entry.GetName());
            if (entry.IsAesEncrypted())
            {
                // The AES extra data is appended before its length is read, so that length
                // includes it.
                entry.AppendAesExtra();
            }
            int extraLength = entry.GetExtraData().Length;
            // Entries for which IsEncrypted is true get 20 extra bytes reserved for a Zip64 field.
            // CloseEntry adds the same 20 to ArchiveOffset.
            int zip64Length = entry.IsEncrypted() ? 20 : 0;
            T(name.Length);
            T(extraLength + zip64Length);
            jyh.WriteBlocks(name, 0, name.Length);
            if (entry.IsEncrypted())
            {
                // The 20 reserved bytes are zeros written after this mark. CloseEntry returns here
                // to fill them when it rewrites the header.
                jyh.MarkRestorePoint("zip64header");
                H(0);
                w(0L);
                w(0L);
            }
            jyh.WriteBlocks(entry.GetExtraData(), 0, extraLength);
            // The per-entry byte count starts again at zero for the new entry.
            EntryStart = 0L;
            this.x = entry;
            crc.b();
            switch (mode)
            {
                case 8:
                case 98:
                case 12:
                    // The same three modes are the ones CloseEntry treats as compressed. For them
                    // it reads the stored size from base.I.GetTotalBytesRead, so base.I is reset
                    // for each entry.
                    base.I.Reset();
                    break;
            }
            if (entry.IsStreamed())
            {
                if (entry.IsAesEncrypted())
                {
                    // The parameters are created once; SetReuseSalt is given the inverse of
                    // IsExtracted.
                    if (this.aesParameters == null)
                    {
                        this.aesParameters = new CryptoSessionKeys();
                        this.aesParameters.SetReuseSalt(!entry.IsExtracted());
                    }
                    if (entry.GetVerifier() != null && entry.GetVerifier().Length > 0)
                    {
                        // A non-empty verifier from the entry becomes the salt and turns salt
                        // reuse on.
                        this.aesParameters.salt = entry.GetVerifier();
                        this.aesParameters.SetReuseSalt(true);
                    }
                    // From here on, every write for this entry, header placeholders excepted, goes
                    // through the AES stream, which has already written the salt and verifier.
                    // CloseEntry replaces jyh with the inner writer again.
                    jyh = new ZipAesEncryptStream(jyh, entry.GetEncryptionMethod(), entry.DeriveKey(), this.aesParameters);
                    base.q = null;
                }
                else
                {
                    InitEncryptionHeader(entry.DeriveKey(), entry.GetSize(), entry.GetDosTime(), entry.GetHasDataDescriptor());
                    // The encrypted 12-byte header follows the extra data directly and comes
                    // before any entry data.
                    jyh.WriteBlocks(EncryptionHeader, 0, EncryptionHeader.Length);
                }
            }
            else
            {
                // Clearing the keys means no traditional encryption is applied to later data.
                base.q = null;
            }
        }

        /// <summary>
        /// Completes the current entry: it works out the stored size, records CRC and sizes in the
        /// entry, advances ArchiveOffset past the header and data, writes the sizes in one of two
        /// ways, and then adds the entry to P.
        /// </summary>
        public void CloseEntry()
        {
            if (this.x == null)
            {
                throw new ProtocolException(199, "current entry is null");
            }
            if (this.x.GetFileMode() == 8 || this.x.GetFileMode() == 98 || this.x.GetFileMode() == 12)
            {
                // For compressed modes the base class is finished first, so all compressed output
                // is flushed before its total is read.
                base.FinishArchive();
            }
            // Compressed modes use the compressor's byte total as the stored size; other modes use
            // EntryStart, the number of bytes given to Write.
            long compressedSize = this.x.GetFileMode() == 8 || this.x.GetFileMode() == 98 || this.x.GetFileMode() == 12 ? base.I.GetTotalBytesRead() : EntryStart;
            if (this.x.DeriveKey().Length > 0 && this.x.IsStreamed())
            {
                if (!this.x.IsAesEncrypted())
                {
                    if (this.x.GetHasDataDescriptor())
                    {
                        // With a data descriptor the computed CRC is stored. Without one, the
                        // value already in GetSize is kept, the same one the encryption header
                        // check bytes used.
                        this.x.SetSize(crc.ad());
                    }

                    // The 12-byte encryption header is part of the stored data, so its length is
                    // added to the size.
                    compressedSize += (long)(EncryptionHeader.Length);
                }
                else
                {
                    ZipAesEncryptStream aesStream = (ZipAesEncryptStream)jyh;
                    // Finishing the AES stream writes its last partial block and 10-byte code. The
                    // inner writer becomes jyh again, so the later restore calls reach a writer
                    // that supports them.
                    jyh = aesStream.FinishAndGetInner();
                    compressedSize += aesStream.GetBytesWritten();
                    this.x.SetSize(0L);
                }
            }
            else
            {
                this.x.SetSize(crc.ad());
            }
            // The entry keeps the input byte count through SetTicks and the stored size through
            // SetLocalOffset; FinishArchive reads both back.
            this.x.SetTicks(EntryStart);
            this.x.SetLocalOffset(compressedSize);
            ArchiveOffset += compressedSize;

            // Adds the local header length as WriteLocalHeader wrote it. For example, an 8-byte
            // name, no extra data and no 20-byte reservation add 38, so 100 stored bytes move
            // ArchiveOffset by 138 in total.
            ArchiveOffset += 30 + EncodeName(this.x.GetName()).Length + this.x.GetExtraData().Length + (this.x.IsEncrypted() ? 20 : 0);

            bool restored = false;
            // A successful restore moves writing back to the placeholders after the DOS time.
            if (jyh.TryRestore("descriptor"))
            {
                restored = true;
            }
            // A data descriptor is appended after the data when the entry asks for one or when the
            // writer could not go back.
            if (this.x.GetHasDataDescriptor() || !restored)
            {
                if (restored)
                {
                    jyh.ResetUnsupported();
                }
                H(134695760);
                H((System.Int32)(this.x.GetSize()));
                if (useZip64)
                {
                    w(compressedSize);
                    w(EntryStart);
                    // The descriptor adds 24 bytes with Zip64 sizes and 16 without; the same
                    // length is stored through SetInternalAttributes.
                    ArchiveOffset += 24L;
                }
                else
                {
                    H((System.Int32)(compressedSize));
                    H((System.Int32)(EntryStart));
                    ArchiveOffset += 16L;
                }
                jyh.FinishOutput();
                this.x.SetInternalAttributes(useZip64 ? 24 : 16);
            }
            else
            {
                // rewrite the CRC and sizes in the local header
                H((System.Int32)(this.x.GetSize()));
                if (!this.x.IsEncrypted())
                {
                    H((System.Int32)(compressedSize));
                    H((System.Int32)(EntryStart));
                }
                else
                {
                    // With the 20-byte reservation, both size fields get -1. The actual sizes go
                    // into the reserved bytes as field 1 with 16 data bytes: the input count, then
                    // the stored size.
                    H(-1);
                    H(-1);
                    jyh.ResetUnsupported();
                    jyh.TryRestore("zip64header");
                    T(1);
                    T(16);
                    w(EntryStart);
                    w(compressedSize);
                }
                // Writing then continues after the entry data rather than at the rewritten header.
                jyh.ResetUnsupported();
            }

            // Only closed entries are added to P, so FinishArchive lists only completed entries.
            P.Add(this.x);
            this.x = null;
        }


        /// <summary> Writes the next zip entry data to this output stream.
        /// 
        /// </summary>
        /// <param name="buffer">the buffer containing the zip entry data.
        /// </param>
        /// <param name="offset">the offset into the buffer to read the data from.
        /// </param>
        /// <param name="count">the number of bytes to write.
        /// </param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (this.x == null)
            {
                throw new ProtocolException(199, "current entry is null");
            }

            // Only entries without a key, or with a data descriptor, update the running CRC.
            if (this.x.DeriveKey().Length == 0 || this.x.GetHasDataDescriptor())
            {
                crc.MZ(buffer, offset, count);
            }

            if (this.x.GetFileMode() == 0)
            {
                // Mode 0 encryption works in place, so the caller's buffer holds encrypted bytes
                // after the call.
                if (this.x.NeedsEncryptionHeader())
                {
                    for (int index = offset; index < offset + count; ++index)
                    {
                        byte encrypted = (byte)(buffer[index] ^ base.q.GetKeyStreamByte());
                        base.q.UpdateKeys(buffer[index]);
                        buffer[index] = encrypted;
                    }
                }

                jyh.WriteBlocks(buffer, offset, count);
            }
            else if (this.x.GetFileMode() == 12)
            {
                // Mode 12 data goes to base.I in slices through WriteChunked rather than through
                // base.Write.
                WriteChunked(buffer, offset, count);
            }
            else
            {
                base.Write(buffer, offset, count);
            }
            // The count added is the input length, whatever compression or encryption did to it.
            EntryStart += count;
        }

        /// <summary>
        /// Hands the data to base.I in slices of at most 1000 bytes. For example, 2500 bytes go as
        /// 1000, 1000 and 500, each followed by a CompressChunk call.
        /// </summary>
        private void WriteChunked(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int chunk = (count < 1000 ? count : 1000);
                base.I.SetInputRange(buffer, offset, chunk);
                base.I.CompressChunk(null, 0, 0);
                offset += chunk;
                count -= chunk;
            }
        }

        /// <summary>
        /// A always receives an array that starts at index 0, so a slice at a nonzero offset is
        /// copied into a new array first.
        /// </summary>
        public void WriteQuietly(byte[] buffer, int offset, int count)
        {
            if (offset != 0)
            {
                byte[] part = new byte[count];
                System.Array.Copy(buffer, offset, part, 0, count);
                buffer = part;
            }
            A(buffer, count);
        }

        /// <summary>
        /// The same encoding serves entry names, entry comments and the archive comment. A
        /// ProtocolException from encoding is turned into an IOException that names the encoding.
        /// </summary>
        private byte[] EncodeName(System.String text)
        {
            try
            {
                if (TextHelper2.Matches<string, string>(encodingName, "", 519, 560))
                {
                    return DataCodec.EncodeDefault(text);
                }
                return DataCodec.EncodeWithName(text, encodingName);
            }
            catch (ProtocolException)
            {
                throw new System.IO.IOException("Invalid encoding " + encodingName + ".");
            }
        }

        /// <summary>
        /// A value too large for 32 bits is only accepted for an entry whose IsEncrypted is true
        /// while the writer is set to Zip64.
        /// </summary>
        private void EnsureZip64(ZipEntry entry)
        {
            if (!entry.IsEncrypted())
            {
                throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
            }
            if (!useZip64)
            {
                throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
            }
        }

        /// <summary>
        /// Writes the Zip64 end of central directory record and its locator, using the entry count
        /// and directory size worked out by FinishArchive.
        /// </summary>
        public void WriteZip64EndRecord(int entryCount, int directorySize)
        {
            // zip64 end of central directory record
            H(101075792);
            w(44L);
            T(45);
            T(45);

            // number of this disk and of the disk with the start of the central directory
            w(0L);

            // entries on this disk, total entries, size and offset of the central directory
            w(entryCount);
            w(entryCount);
            w(directorySize);
            // ArchiveOffset still holds the directory's start here, because writing the directory
            // does not advance it.
            w(ArchiveOffset);

            // zip64 end of central directory locator
            H(117853008);

            // number of the disk with the start of the zip64 end of central directory
            H(0);

            // relative offset of the zip64 end of central directory record
            w(ArchiveOffset + directorySize);

            // total number of disks
            H(1);
        }

        /// <summary>Writes the central directory and the end of central
        /// directory record, including the archive comment.
        /// </summary>
        public override void FinishArchive()
        {
            // A second call returns at once, because the first call sets P to null.
            if (this.P == null)
            {
                return;
            }

            if (this.x != null)
            {
                // An entry still open is closed first, so it appears in the directory.
                CloseEntry();
            }
            byte[] comment = EncodeName(t);
            int directorySize = 0;
            for (int i = 0; i < this.P.CountItems(); i++)
            {
                ZipEntry entry = (ZipEntry)this.P.PeekAt(i);
                int extraSize = 0;
                int method = entry.GetVersionNeeded();

                // central directory header signature
                H(33639248);
                T(entry.GetVersionNeededToExtract());
                T(entry.GetVersionNeededToExtract());
                T(GetGeneralPurposeFlags(entry));
                T((System.Int32)(System.Int16)method);
                H(entry.GetDosTime());
                H((System.Int32)entry.GetSize());
                // Stored size, input count and header offset come from the fields CloseEntry and
                // WriteLocalHeader filled, via GetLocalOffset, GetTicks and GetUncompressedSize.
                long compressedSize = entry.GetLocalOffset();
                // Each value above MaxZip32Value is written as -1 and adds 8 bytes to the Zip64
                // extra field.
                if (compressedSize > ZipConstants2.MaxZip32Value)
                {
                    EnsureZip64(entry);
                    H(-1);
                    extraSize += 8;
                }
                else
                {
                    H((System.Int32)compressedSize);
                }

                long size = entry.GetTicks();
                if (size > ZipConstants2.MaxZip32Value)
                {
                    EnsureZip64(entry);
                    H(-1);
                    extraSize += 8;
                }
                else
                {
                    H((System.Int32)size);
                }
                long headerOffset = entry.GetUncompressedSize();
                if (headerOffset > ZipConstants2.MaxZip32Value)
                {
                    EnsureZip64(entry);
                    extraSize += 8;
                }
                if (extraSize > 0)
                {
                    // 4 more bytes are added for the extra field's own header. For example, only a
                    // large input count gives 12, written as field 1 with length 8.
                    extraSize += 4;
                }
                byte[] name = EncodeName(entry.GetName());
                T(name.Length);
                byte[] extra = entry.GetExtraData();
                T(extra.Length + extraSize);

                byte[] entryComment = EncodeName(entry.GetComment());
                T(entryComment.Length);

                T(0);
                T(entry.IsUtf8() ? 1 : 0);

                // A name that MatchesSuffix finds ending in "/" must carry the 0x10 bit in
                // GetFlags, or the archive is not finished.
                if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(entry.GetName(), "/", 813, '̰') && (entry.GetFlags() & 0x10) == 0)
                {
                    throw new System.IO.IOException("Mismatch in directory attribute.");
                }
                H(entry.GetFlags());
                if (headerOffset > ZipConstants2.MaxZip32Value)
                {
                    H(-1);
                }
                else
                {
                    H((System.Int32)headerOffset);
                }
                jyh.WriteBlocks(name, 0, name.Length);
                // The Zip64 values follow in a fixed order: input count, stored size, header
                // offset, each present only when it was replaced by -1 above.
                if (extraSize > 0)
                {
                    // Zip64 extended information extra field
                    T(1);
                    T(extraSize - 4);
                    if (size > ZipConstants2.MaxZip32Value)
                    {
                        w(size);
                    }
                    if (compressedSize > ZipConstants2.MaxZip32Value)
                    {
                        w(compressedSize);
                    }
                    if (headerOffset > ZipConstants2.MaxZip32Value)
                    {
                        w(headerOffset);
                    }
                }
                jyh.WriteBlocks(extra, 0, extra.Length);
                jyh.WriteBlocks(entryComment, 0, entryComment.Length);
                // Keeps a running total of the directory length. For example, a 10-byte name with
                // no extras or comment adds 56.
                directorySize += 46 + name.Length + extraSize + extra.Length + entryComment.Length;
            }

            if (useZip64)
            {
                WriteZip64EndRecord(this.P.CountItems(), directorySize);
            }

            // end of central directory record
            H(101010256);
            T(0); // number of this disk
            T(0); // number of the disk with the start of the central directory
            // 0xfffe or more entries are written as -1. For example, 70,000 entries give -1 in
            // both count fields, leaving the real count to the Zip64 record.
            T((System.Int32)((System.Int16)(this.P.CountItems() >= 0xfffe ? -1 : this.P.CountItems())));
            T((System.Int32)((System.Int16)(this.P.CountItems() >= 0xfffe ? -1 : this.P.CountItems())));
            H(directorySize);
            // An offset above Zip64SizeThreshold is written as -1.
            H((System.Int32)(ArchiveOffset > ZipConstants2.Zip64SizeThreshold ? -1 : ArchiveOffset));

            T(comment.Length);
            jyh.WriteBlocks(comment, 0, comment.Length);
            jyh.FinishOutput();
            // Clearing P marks the archive as finished: later FinishArchive calls return at once
            // and WriteLocalHeader refuses new entries.
            this.P = null;
            return;
        }

        public override void Close()
        {
            try
            {
                FinishArchive();
            }
            finally
            {
                // The underlying writer is flushed even when finishing the archive throws.
                jyh.FlushInner();
            }
        }

        internal static System.Text.Encoding GetEncoding(int key1, int key2)
        {
            // Both arguments are ignored, and the result is always UTF-8.
            return System.Text.Encoding.UTF8;
        }
    }
}
