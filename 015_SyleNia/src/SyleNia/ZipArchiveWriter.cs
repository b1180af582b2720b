/*
 * Writes a ZIP archive as a stream of records. WriteEntryHeader writes a local header for each
 * entry, Write feeds that entry's data to the Crc32 in afk and then stores, encrypts or compresses
 * it, CloseEntry settles the sizes and adds the entry to y, and WriteCentralDirectory writes one
 * record per entry in y followed by the end records. The local header leaves placeholders after
 * the named marks "descriptor" and "zip64header". CloseEntry seeks back to those marks and fills
 * them when they are found, and otherwise appends a data descriptor. ArchiveBytesWritten tracks
 * where the next local header starts, and it is also where the directory begins. The required
 * order is header, data, then close (a new header closes the previous entry), with the directory
 * last; after that y is null.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace SyleNia
{
    internal sealed class ZipArchiveWriter : ZipStreamBase, IBlockWriter
    {
        /// <summary>
        /// These flags match the bits set by GetGeneralPurposeFlags; the value 6 used there is
        /// CompressionOptionFlag | CompressionSpeedFlag.
        /// </summary>
        public const int EncryptionFlag = 1;
        public const int CompressionOptionFlag = 2;
        public const int CompressionSpeedFlag = 4;
        public const int DataDescriptorFlag = 8;
        /// <summary>
        /// Set by SetEncodingName, then encoded with EncodeName and written as the last bytes of
        /// WriteCentralDirectory, with its length just before it.
        /// </summary>
        private string archiveComment = "";
        /// <summary>
        /// Twelve bytes built by InitTraditionalEncryption and written right after the local
        /// header; CloseEntry adds their count to the compressed size.
        /// </summary>
        internal byte[] EncryptionHeader;
        /// <summary>
        /// The entry between WriteEntryHeader and CloseEntry; it is null when none is open, and
        /// Write and CloseEntry throw in that case.
        /// </summary>
        private IZipEntry currentEntry = null;
        /// <summary>
        /// Counts the bytes passed to Write for the open entry, taken before compression or
        /// encryption; WriteEntryHeader resets it.
        /// </summary>
        internal long EntryBytesWritten = 0;
        /// <summary>
        /// Offset where the next local header will start; once every entry is closed it is also the
        /// start of the central directory.
        /// </summary>
        internal long ArchiveBytesWritten = 0;
        internal string EntryEncodingName = "";
        /// <summary>
        /// Snapshot taken by Rollback and put back by RestoreToMarkedPoint.
        /// </summary>
        private int restoreEntryCount = 0;
        private long restoreBytesWritten = 0;

        /// <summary>
        /// Stores the archive comment, not an encoding; EntryEncodingName is set only by the
        /// constructors.
        /// </summary>
        public void SetEncodingName(string comment)
        {
            archiveComment = comment;
        }

        /// <summary>
        /// H selects 64-bit sizes in data descriptors and adds the Zip64 end record; it must be
        /// true before WriteCentralDirectory meets any value above ZipConstants.Zip64Limit, or
        /// EnsureZip64 throws.
        /// </summary>
        public void SetStreamFlag(bool value)
        {
            base.H = value;
        }

        /// <summary>
        /// Builds the 12-byte header from random bytes, replaces the last one or two with check
        /// bytes, then encrypts every byte with the new CipherState in O.
        /// </summary>
        private void InitTraditionalEncryption(byte[] password, long crc, int modTime, bool useDescriptor)
        {
            O = new CipherState(password);
            EncryptionHeader = new byte[12];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(EncryptionHeader);
            }
            // With a descriptor, only byte 11 is replaced, from bits 8-15 of modTime (0x5A3C gives
            // 0x5A); otherwise crc 0x12345678 gives byte 10 = 0x34 and byte 11 = 0x12.
            if (useDescriptor == true)
            {
                EncryptionHeader[11] = ((byte)(modTime >> 8));
            }
            else
            {
                EncryptionHeader[10] = ((byte)(crc >> 16));
                EncryptionHeader[11] = ((byte)(crc >> 24));
            }
            for (int index = 0; index < 12; index++)
            {
                // The key byte is taken from O before O.Q runs, and O.Q receives the plain byte,
                // not the encrypted one; Write uses the same order for stored data.
                byte encrypted = (byte)(EncryptionHeader[index] ^ O.g());
                O.Q(EncryptionHeader[index]);
                EncryptionHeader[index] = encrypted;
            }
        }

        /// <summary>
        /// Both constructors start with H false, no AES key material, an empty y and a fresh Crc32.
        /// </summary>
        public ZipArchiveWriter(IBufferedSink sink, string encoding) : base(sink)
        {
            base.H = false;
            o = null;
            y = new ObjectList();
            afk = new Crc32();
            EntryEncodingName = encoding;
        }

        public ZipArchiveWriter(IBufferedSink sink, DeflateStreamBase compressor, string encoding) : base(sink, compressor)
        {
            base.H = false;
            o = null;
            y = new ObjectList();
            afk = new Crc32();
            EntryEncodingName = encoding;
            // A compressor that is an IBlockChainWriter gets this writer as its sink.
            if (compressor is IBlockChainWriter)
            {
                ((IBlockChainWriter)compressor).SetSink(this);
            }
        }

        /// <summary>
        /// Adds entries straight to y without writing local headers, so WriteCentralDirectory lists
        /// them together with closed entries, in the order they were added.
        /// </summary>
        public void AddEntries(IZipEntry[] entries)
        {
            for (int index = 0; index < entries.Length; index++)
            {
                y.Add(entries[index]);
            }
        }

        /// <summary>
        /// Every later header offset, and the directory offset, builds on this value.
        /// </summary>
        public void SetArchiveBytes(long value)
        {
            ArchiveBytesWritten = value;
        }

        /// <summary>
        /// An explicit flag value on the entry (anything but -1) overrides every computed bit.
        /// CanSeek is always false for ZipTargetStream, so bit 8 is set for it only when the entry
        /// requests a data descriptor.
        /// </summary>
        private int GetGeneralPurposeFlags(IZipEntry entry)
        {
            if (entry.HJ() != -1)
            {
                return entry.HJ();
            }
            int flags = 0;
            if (entry.HC() == true)
            {
                flags |= 1;
            }
            if (K.CanSeek() == true || entry.HW() == true)
            {
                flags |= 8;
            }
            // For P() 8 or 9, V() 1 sets bits 2 and 4, V() 2 sets bit 4 and V() 6 sets bit 2;
            // other values add nothing. Example: HC true, HW false, P() 8 and V() 2 on a
            // ZipTargetStream give 1 | 4 = 5.
            if (entry.P() == 8 || entry.P() == 9)
            {
                if (entry.V() == 1)
                {
                    flags |= 6;
                }
                else if (entry.V() == 2)
                {
                    flags |= 4;
                }
                else if (entry.V() == 6)
                {
                    flags |= 2;
                }
            }
            return flags;
        }

        /// <summary>
        /// Acts only on a ZipTargetStream, and does nothing for any other K. It adds a "restore"
        /// mark and saves the entry count and offset that belong with it. A later call adds a newer
        /// mark and replaces the saved values.
        /// </summary>
        public void Rollback()
        {
            if (K is ZipTargetStream)
            {
                ((ZipTargetStream)K).AddEntry("restore");
                restoreEntryCount = (y != null) ? y.GetCount() : 0;
                restoreBytesWritten = ArchiveBytesWritten;
            }
        }

        /// <summary>
        /// Truncates the file at the last "restore" mark and writes a fresh central directory.
        /// Entries closed after the mark are dropped from y, so they do not appear in that directory.
        /// </summary>
        public void RestoreToMarkedPoint()
        {
            // An entry still open is dropped without CloseEntry, so it never reaches y.
            currentEntry = null;
            if (K is ZipTargetStream)
            {
                // SeekEntry takes the newest "restore" mark, so only the last Rollback can be
                // returned to.
                bool found = ((ZipTargetStream)K).SeekEntry("restore");
                if (found == false)
                {
                    throw new SslChainException(199, "Unable to restore file.");
                }
                ((ZipTargetStream)K).RestoreToMark();
                // If the directory was already written, y is null: the saved values are not put
                // back, and the WriteCentralDirectory call below returns without writing anything.
                if (y != null)
                {
                    y.SetCount(restoreEntryCount);
                    ArchiveBytesWritten = restoreBytesWritten;
                }
                WriteCentralDirectory();
            }
            else
            {
                throw new SslChainException(199, "No restore point marked.");
            }
        }

        public void WriteEntryHeader(IZipEntry entry)
        {
            // y becomes null at the end of WriteCentralDirectory, so no entry can start after the
            // directory has been written.
            if (y == null)
            {
                throw new SslChainException(199, "Can't put another zip entry -- stream was finished!");
            }
            int method = entry.P();
            if (method == 0)
            {
                entry.Z(entry.HH());
            }
            // Starting a new entry closes the previous one, so callers may skip CloseEntry between
            // entries.
            if (currentEntry != null)
            {
                CloseEntry();
            }
            // entry.UV receives the offset where this header starts, which is ArchiveBytesWritten
            // as the previous CloseEntry left it.
            entry.UV(ArchiveBytesWritten);
            entry.P(method);
            P(67324752);
            I(entry.Hu());
            I(GetGeneralPurposeFlags(entry));
            I(entry.A());
            P(entry.HM());
            // The three zeros after this mark are placeholders; CloseEntry seeks back to the mark
            // and writes D(), the compressed size and EntryBytesWritten over them.
            K.AddEntry("descriptor");
            P(0);
            P(0);
            P(0);
            byte[] nameBytes = EncodeName(entry.Q());
            if (entry.Hx())
            {
                entry.Hi();
            }

            int extraLength = entry.HG().Length;
            // The 20 bytes reserved for the Zip64 block below are counted in the extra length
            // together with HG().
            int zip64Length = entry.W() ? 20 : 0;
            I(nameBytes.Length);
            I(extraLength + zip64Length);
            K.Write(nameBytes, 0, nameBytes.Length);
            if (entry.W() == true)
            {
                // Placeholder that CloseEntry overwrites with 1, 16 and the two 64-bit sizes.
                K.AddEntry("zip64header");
                P(0);
                Q(0L);
                Q(0L);
            }
            K.Write(entry.HG(), 0, extraLength);
            EntryBytesWritten = 0L;
            currentEntry = entry;
            afk.I();
            // Methods 12, 8 and 98 call C.CO() here; Write then sends 12 through WriteInChunks and
            // 8 and 98 through base.Write.
            switch (method)
            {
                case 12:
                    this.C.CO();
                    break;
                case 8:
                case 98:
                    this.C.CO();
                    break;
            }
            if (entry.HC() == true)
            {
                if (entry.Hx() == true)
                {
                    if (o == null)
                    {
                        // Key material is created once and kept for later AES entries; the salt is
                        // kept unless HV() is true, and an entry with a non-empty HY() forces
                        // keeping, using that salt.
                        o = new AesKeyMaterial();
                        o.SetKeepSalt(!entry.HV());
                    }
                    if (entry.HY() != null && entry.HY().Length > 0)
                    {
                        o.PreviousSalt = entry.HY();
                        o.SetKeepSalt(true);
                    }
                    // K is wrapped for this entry's data; CloseEntry unwraps it with
                    // GetBaseStream.
                    K = new ZipAesOutputStream(K, entry.HT(), entry.HA(), o);
                    O = null;
                }
                else
                {
                    // The header goes out right after the local header, before any entry data.
                    this.InitTraditionalEncryption(entry.HA(), entry.D(), entry.HM(), entry.HW());
                    K.Write(EncryptionHeader, 0, EncryptionHeader.Length);
                }
            }
            else
            {
                O = null;
            }
        }

        public void CloseEntry()
        {
            if (currentEntry == null)
            {
                throw new SslChainException(199, "current entry is null");
            }
            // For methods 8, 98 and 12 the base WriteCentralDirectory runs first and the
            // compressed size comes from C.F(); for any other method it equals EntryBytesWritten.
            if (currentEntry.P() == 8 || currentEntry.P() == 98 || currentEntry.P() == 12)
            {
                base.WriteCentralDirectory();
            }
            long compressedSize = (currentEntry.P() == 8 || currentEntry.P() == 98 || currentEntry.P() == 12) ? this.C.F() : EntryBytesWritten;
            if (currentEntry.HA().Length > 0 && currentEntry.HC() == true)
            {
                if (currentEntry.Hx() == false)
                {
                    if (currentEntry.HW() == true)
                    {
                        // With traditional encryption, afk's value is stored only when HW() is
                        // true, because Write feeds afk only in that case or when there is no
                        // password.
                        currentEntry.m(afk.ee());
                    }
                    compressedSize += EncryptionHeader.Length;
                }
                else
                {
                    // K must still be the wrapper set by WriteEntryHeader; unwrapping it puts back
                    // the plain K before the descriptor and the next headers are written.
                    ZipAesOutputStream aesStream = (ZipAesOutputStream)K;
                    K = aesStream.GetBaseStream();
                    compressedSize += aesStream.GetBytesWritten();
                    currentEntry.m(0L);
                }
            }
            else
            {
                currentEntry.m(afk.ee());
            }
            currentEntry.F(EntryBytesWritten);
            currentEntry.Z(compressedSize);
            ArchiveBytesWritten += compressedSize;
            // The 30 is the fixed part of the local header and the 20 is the Zip64 block, as
            // written by WriteEntryHeader, so ArchiveBytesWritten ends at the next header.
            // Example: 100 compressed bytes, name "a.txt", no extra data and no Zip64 add 100,
            // then 35.
            ArchiveBytesWritten += 30 + this.EncodeName(currentEntry.Q()).Length + currentEntry.HG().Length + (currentEntry.W() ? 20 : 0);
            bool marked = K.SeekEntry("descriptor");
            // A trailing descriptor is written when the entry asks for one or when there is no
            // mark to patch. If a mark was found, the position first returns to the end.
            if (currentEntry.HW() == true || marked == false)
            {
                if (marked == true)
                {
                    K.RestorePosition();
                }
                P(134695760);
                P((int)currentEntry.D());
                if (base.H == true)
                {
                    Q(compressedSize);
                    Q(EntryBytesWritten);
                }
                else
                {
                    P((int)compressedSize);
                    P((int)EntryBytesWritten);
                }
                // The descriptor adds 16 bytes with 32-bit sizes, or 24 when H selects 64-bit
                // sizes; Uo receives the same count.
                ArchiveBytesWritten += 16L;
                if (base.H == true)
                {
                    ArchiveBytesWritten += 8L;
                }
                K.Finish();
                currentEntry.Uo(base.H ? 24 : 16);
            }
            else if (marked == true)
            {
                // Without Zip64, D() and both sizes fill the placeholders. With Zip64 the sizes
                // are written as -1, and the position returns to the end so SeekEntry can save it
                // before moving to "zip64header". There 1, 16, the uncompressed size and then the
                // compressed size are written.
                P((int)currentEntry.D());
                if (currentEntry.W() == false)
                {
                    P((int)compressedSize);
                    P((int)EntryBytesWritten);
                }
                else
                {
                    P(-1);
                    P(-1);
                    K.RestorePosition();
                    K.SeekEntry("zip64header");
                    I(1);
                    I(16);
                    Q(EntryBytesWritten);
                    Q(compressedSize);
                }
                // Returns to the end so the next header follows this entry's data.
                K.RestorePosition();
            }
            // Only closed entries join y, in the order they were closed.
            Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(y, currentEntry, 2, 39);
            currentEntry = null;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (currentEntry == null)
            {
                throw new SslChainException(199, "current entry is null");
            }
            // afk takes the plain bytes before the XOR below overwrites them in buffer.
            if (currentEntry.HA().Length == 0 || currentEntry.HW() == true)
            {
                afk.C(buffer, offset, count);
            }
            if (currentEntry.P() == 0)
            {
                // Stored data is encrypted in place, so the caller's buffer holds ciphertext after
                // this call.
                if (currentEntry.HB() == true)
                {
                    for (int index = offset; index < offset + count; index++)
                    {
                        byte encrypted = (byte)(buffer[index] ^ O.g());
                        O.Q(buffer[index]);
                        buffer[index] = encrypted;
                    }
                }
                K.Write(buffer, offset, count);
            }
            else if (currentEntry.P() == 12)
            {
                WriteInChunks(buffer, offset, count);
            }
            else
            {
                base.Write(buffer, offset, count);
            }
            EntryBytesWritten += count;
        }

        private void WriteInChunks(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                // At most 1000 bytes go to C.N at a time, each chunk followed by C.J(null, 0, 0):
                // 2500 bytes go as 1000, 1000 and 500, and a count of 0 does nothing.
                int chunk = (count < 1000) ? count : 1000;
                this.C.N(buffer, offset, chunk);
                this.C.J(null, 0, 0);
                offset += chunk;
                count -= chunk;
            }
        }

        /// <summary>
        /// Any exception from D is passed on as an IOException.
        /// </summary>
        public void WriteOrIgnore(byte[] buffer, int offset, int count)
        {
            try
            {
                D(buffer, count);
            }
            catch (Exception ex)
            {
                throw new IOException(ex.Message);
            }
        }

        private byte[] EncodeName(string text)
        {
            byte[] array;
            try
            {
                // With no encoding name xE is used, otherwise KM with that name; an encoding
                // failure becomes an IOException that names the encoding.
                if (OidMatcher.E<string, string>(EntryEncodingName, "", 116, 21))
                {
                    array = ByteArrayHelper.xE(text);
                }
                else
                {
                    array = ByteArrayHelper.KM(text, EntryEncodingName);
                }
            }
            catch (SslChainException)
            {
                throw new IOException(WideKeyCipher.ConcatThree<string, string, string>("Invalid encoding ", EntryEncodingName, ".", 667, '˔'));
            }
            return array;
        }

        /// <summary>
        /// Any value above ZipConstants.Zip64Limit needs both entry.W() and H to be true.
        /// </summary>
        private void EnsureZip64(IZipEntry entry)
        {
            if (entry.W() == false)
            {
                throw new IOException("Expected to be writing Zip64 format archive.");
            }
            if (base.H == false)
            {
                throw new IOException("Expected to be writing Zip64 format archive.");
            }
        }

        /// <summary>
        /// Written before the end record, and only when H is true. It holds the entry count twice,
        /// directorySize and ArchiveBytesWritten as the directory start. A second record follows,
        /// giving ArchiveBytesWritten + directorySize, where the first record begins.
        /// </summary>
        public void WriteZip64EndRecord(int entryCount, int directorySize)
        {
            P(101075792);
            Q(44L);
            I(45);
            I(45);
            Q(0L);
            Q(entryCount);
            Q(entryCount);
            Q(directorySize);
            Q(ArchiveBytesWritten);
            P(117853008);
            P(0);
            Q(ArchiveBytesWritten + directorySize);
            P(1);
        }

        public override void WriteCentralDirectory()
        {
            // A call made after the directory has been written returns at once.
            if (y == null)
            {
                return;
            }
            if (currentEntry != null)
            {
                CloseEntry();
            }
            byte[] commentBytes = EncodeName(archiveComment);
            int directorySize = 0;
            for (int index = 0; index < y.GetCount(); index++)
            {
                IZipEntry entry = (IZipEntry)y.GetValue(index);
                int zip64Length = 0;
                IZipEntry current = entry;
                int method = current.A();
                P(33639248);
                I(entry.Hu());
                I(current.Hu());
                I(GetGeneralPurposeFlags(entry));
                I((short)method);
                P(current.HM());
                P((int)entry.D());
                long compressedSize = entry.HQ();
                // Each of the compressed size, uncompressed size and header offset above
                // ZipConstants.Zip64Limit writes -1 in its 32-bit field and adds 8 to the Zip64
                // block, plus 4 for the block header. Example: only the uncompressed size over the
                // limit gives 12, written as 1, 8, then that size.
                if (compressedSize > ZipConstants.Zip64Limit)
                {
                    EnsureZip64(entry);
                    P(-1);
                    zip64Length += 8;
                }
                else
                {
                    P((int)compressedSize);
                }
                long uncompressedSize = entry.HH();
                if (uncompressedSize > ZipConstants.Zip64Limit)
                {
                    EnsureZip64(entry);
                    P(-1);
                    zip64Length += 8;
                }
                else
                {
                    P((int)uncompressedSize);
                }
                long headerOffset = current.HD();
                if (headerOffset > ZipConstants.Zip64Limit)
                {
                    EnsureZip64(current);
                    zip64Length += 8;
                }
                if (zip64Length > 0)
                {
                    zip64Length += 4;
                }
                byte[] nameBytes = EncodeName(current.Q());
                I(nameBytes.Length);
                byte[] extraBytes = entry.HG();
                I(extraBytes.Length + zip64Length);
                byte[] entryCommentBytes = EncodeName(entry.He());
                I(entryCommentBytes.Length);
                I(0);
                I(entry.HL() ? 1 : 0);
                // A name ending in "/" must have bit 16 set in Hf(); otherwise the whole directory
                // write fails.
                if (Rc4Stubs.EndsWithValue<string, string>(current.Q(), "/", 855, 777) && (entry.Hf() & 16) == 0)
                {
                    throw new IOException("Mismatch in directory attribute.");
                }
                P(entry.Hf());
                if (headerOffset > ZipConstants.Zip64Limit)
                {
                    P(-1);
                }
                else
                {
                    P((int)headerOffset);
                }
                K.Write(nameBytes, 0, nameBytes.Length);
                if (zip64Length > 0)
                {
                    I(1);
                    I(zip64Length - 4);

                    // In the block the order is uncompressed, compressed, offset, the reverse of
                    // the first two fixed fields.
                    if (uncompressedSize > ZipConstants.Zip64Limit)
                    {
                        Q(uncompressedSize);
                    }
                    if (compressedSize > ZipConstants.Zip64Limit)
                    {
                        Q(compressedSize);
                    }
                    if (headerOffset > ZipConstants.Zip64Limit)
                    {
                        Q(headerOffset);
                    }
                }
                K.Write(extraBytes, 0, extraBytes.Length);
                K.Write(entryCommentBytes, 0, entryCommentBytes.Length);
                // 46 is the fixed part of each record; directorySize goes into both end records.
                directorySize += 46 + nameBytes.Length + zip64Length + extraBytes.Length + entryCommentBytes.Length;
            }
            if (base.H == true)
            {
                WriteZip64EndRecord(y.GetCount(), directorySize);
            }
            P(101010256);
            I(0);
            I(0);
            // 65534 or more entries store -1, which is 0xFFFF as a short, in both count fields.
            int entryCountField = (y.GetCount() >= 65534) ? -1 : y.GetCount();
            I((short)entryCountField);
            I((short)entryCountField);
            P(directorySize);
            // The directory writes leave ArchiveBytesWritten unchanged, so it still gives the
            // directory start; above ZipConstants.Zip64SizeThreshold it is stored as -1.
            int directoryOffset = (ArchiveBytesWritten > ZipConstants.Zip64SizeThreshold) ? -1 : ((int)ArchiveBytesWritten);
            P(directoryOffset);
            I(commentBytes.Length);
            K.Write(commentBytes, 0, commentBytes.Length);
            K.Finish();
            // A null y marks the archive as finished.
            y = null;
        }

        /// <summary>
        /// K.Close runs even if writing the directory throws.
        /// </summary>
        public override void CloseStream()
        {
            try
            {
                WriteCentralDirectory();
            }
            finally
            {
                K.Close();
            }
        }

        static ZipArchiveWriter()
        {
            AsnResolverElement.RegisterResolver();
        }
    }
}
