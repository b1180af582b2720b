/*
 * Writes ZIP archives, either into an existing random-access file (ZipFileWriter to ZipEntryWriter
 * to ZipOutputStream to PositivalneNixingStream) or into a wrapped stream (ZipDeflateOutput to
 * ZipOutputStream to BufferedOutputStream), and reads byte windows of an archive through
 * SubStream. ZipOutputStream does the format work. WriteLocalHeader starts an entry with zeroed
 * CRC and size fields, and WriteChunks stores or compresses the data. CloseEntry either patches
 * those fields through named restore points on a seekable sink or appends a data descriptor, and
 * Finish writes the central directory and end records. Entries must be opened and closed in pairs
 * and the archive ended with Finish or Flush; after Finish the entry list is null and no more
 * entries are accepted. AES entries temporarily swap the sink for an AesEncryptStream, while
 * ZipCrypto entries get a 12-byte encrypted header before their data.
 */
using System;
using System.IO;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace FormulaEngine {
   using System;
   using System.IO;
   
   /// <summary>
   /// Reads a fixed window of an ArchiveStream, from start up to start + length, keeping its own
   /// cursor so reads never run past the window's end.
   /// </summary>
   internal sealed class SubStream : StreamWrapper2 {
     internal ArchiveStream baseStream;
     /// <summary>
     /// Absolute offset in baseStream of the next byte to read; it moves from start toward
     /// endPosition and never beyond it.
     /// </summary>
     internal long position;
     /// <summary>
     /// Exclusive end of the window; for start 100 and length 50 it is 150.
     /// </summary>
     internal long endPosition;
     
     public SubStream(ArchiveStream stream, long start, long length) {
       baseStream = stream;
       position = start;
       endPosition = start + length;
     }
     
     /// <summary>
     /// Bytes left in the window, cast to int, so a remainder larger than int.MaxValue does not fit
     /// this result.
     /// </summary>
     public override int GetRemainingLength() {
       int remaining = (int)(endPosition - position);
       return remaining;
     }
     
     /// <summary>
     /// Returns -1 once the cursor reaches endPosition; otherwise it hands the current offset to
     /// baseStream, advances the cursor by one and returns the byte read masked into 0..255, so a
     /// data byte can never look like the -1 end marker.
     /// </summary>
     public override int ReadNextByte() {
       int result;
       
       if (position == endPosition) {
         result = -1;
       } else {
         ArchiveStream stream = baseStream;
         long current;
         position = (current = position) + 1;
         stream.wI(current);
         
         result = baseStream.IU() & 255;
       }
       return result;
     }
     
     public override int ReadBytes(
       byte[] buffer,
       int offset,
       int count
     ) {
       int read;
       
       // Clamps the request to what remains: with 3 bytes left and count 10, count becomes 3. Only
       // a request larger than what is left, with nothing left, returns -1; count 0 at the end
       // still falls through to the base read.
       if (count > endPosition - position) {
         count = (int)(endPosition - position);
         if (count == 0) {
           return -1;
         }
       }
       
       // set the actual position of file pointer
       baseStream.wI(position);
       
       read = baseStream.L(buffer, offset, count);
       // The cursor advances by the clamped count, not by read, whenever any byte was read.
       if (read > 0) {
         position += count;
       }
       
       return read;
     }
     
     /// <summary>
     /// Skips forward only. A negative count returns 0 without moving, and a count past the end is
     /// cut to the bytes left, so 20 with 8 left moves 8 and returns 8.
     /// </summary>
     public override long SeekRelative(long count) {
       if (count < 0) {
         return 0;
       }
       
       if (count > endPosition - position) {
         count = endPosition - position;
       }
       
       position += count;
       return count;
     }
   }
   
   /// <summary>
   /// Appends entries to an existing archive file by passing every call on to a ZipEntryWriter that
   /// writes straight into the file's channel.
   /// </summary>
   internal sealed class ZipFileWriter : ZipArchive2, IArchiveOutput
   {
     internal ZipEntryWriter entryWriter;
     internal RandomAccessFile fileChannel = null;
     
     /// <summary>
     /// The file must already exist. Its central directory is read before the writer gets the zip64
     /// setting and the existing entries, and those entries are written again in the new central
     /// directory when the writer finishes.
     /// </summary>
     public ZipFileWriter(string path, CompressionEncoder encoder, string encoding, ArchiveHandler handler) : base(
       handler
     ) {
       FilePath = path;
       TextEncoding = encoding;
       FileHandle file = new FileHandle(path);
       if (!file.Exists()) {
         throw new System.IO.IOException("File " + path + " does not exist or has been deleted.");
       }
       Reader = new ArchiveStream(path, "rw");
       fileChannel = Reader.wO();
       entryWriter = new ZipEntryWriter(fileChannel, encoder, encoding);
       ReadCentralDirectory();
       
       entryWriter.SetZip64(NeedsZip64);
       entryWriter.AddEntries(Entries);
     }
     
     public void SetZip64(bool enabled) {
       entryWriter.SetZip64(enabled);
     }
     
     public void SetLeaveOpen(bool value) {
       entryWriter.SetLeaveOpen(value);
     }
     
     /// <summary>
     /// The base archive is closed first; then the writer finishes, which writes the central
     /// directory and truncates the file at its final position.
     /// </summary>
     public override void Close() {
       base.Close();
       entryWriter.Finish();
     }
     
     /// <summary>
     /// Before the first appended entry, the file is cut at the old central directory and the
     /// writer's offset is set there, so new local headers take its place. A restore point is also
     /// recorded so that appended entries can be rolled back, and zeroing the offset makes all of
     /// this happen only once.
     /// </summary>
     public void BeginEntry(ZipEntry entry) {
       // drop the old central directory before appending
       if (CentralDirectoryOffset != 0) {
         Reader.wI(CentralDirectoryOffset);
         fileChannel.Truncate(CentralDirectoryOffset);
         entryWriter.SetArchiveOffset(CentralDirectoryOffset);
         entryWriter.MarkRestore();
         CentralDirectoryOffset = 0;
       }
       
       entryWriter.BeginEntry(entry);
     }
     
     /// <summary>
     /// Rolls the file back to the restore point recorded by BeginEntry, dropping entries appended
     /// since then, and writes the central directory again.
     /// </summary>
     public void ReadByte() {
       entryWriter.RestoreFromMark();
     }
     
     public void Write(byte[] buffer, int offset, int count) {
       entryWriter.Write(buffer, offset, count);
     }
     
     public void WriteByte(int value) {
       entryWriter.WriteByte(value);
     }
     
     public void WriteShort(int value) {
       entryWriter.WriteShort(value);
     }
     
     public void CloseEntry() {
       entryWriter.CloseEntry();
     }
     
     public void WriteCentralDirectory() {
       entryWriter.WriteCentralDirectory();
     }
     
     public void SetComment(string comment)
     {
       entryWriter.SetComment(comment);
     }
     
     public void SetArchiveOffset(long offset) {
       entryWriter.SetArchiveOffset(offset);
     }
   }
   
   /// <summary>
   /// Size limits that decide when header fields switch to Zip64 form: Zip32MaxValue applies to
   /// entry sizes and local header offsets, and Zip64Threshold applies to the central directory
   /// offset in the end record.
   /// </summary>
   internal sealed class Zip64Limits
   {
     public Zip64Limits() {
     }
     
     public static long Zip64Threshold = 4200000000L;
     public static long Zip32MaxValue = 4294967294L;
   }
   
   /// <summary>
   /// Encrypts an entry's data in the ZIP AES layout: salt and password verifier first, then
   /// AES-CTR ciphertext, then the first 10 bytes of a HmacSha1 value computed over the ciphertext.
   /// </summary>
   internal sealed class AesEncryptStream : IOutputStream
   {
     internal IOutputStream innerStream = null;
     internal byte[] aesKey = null;
     internal byte[] hmacKey = null;
     internal byte[] encryptionSalt = null;
     internal byte[] passwordVerifier = null;
     
     internal AesCtrTransform aesCtr = null;
     internal HmacSha1 hmac = null;
     
     /// <summary>
     /// Counts only the salt, verifier and MAC bytes, not the ciphertext; CloseEntry adds this
     /// overhead to the compressed size.
     /// </summary>
     internal int bytesWritten = 0;
     /// <summary>
     /// Set once the MAC is written; after that, Write and Flush throw.
     /// </summary>
     internal bool isFinished = false;
     /// <summary>
     /// Holds a partial 16-byte block between Write calls so that only full blocks are transformed;
     /// blockFill is how many of its bytes are in use.
     /// </summary>
     internal byte[] blockBuffer = new byte[16];
     internal int blockFill = 0;
     
     /// <summary>
     /// Keys are derived before anything is written, and the salt and verifier go straight to
     /// output, so the entry data begins with them. Any failure while deriving surfaces as
     /// IOException.
     /// </summary>
     public AesEncryptStream(IOutputStream output, int strength, byte[] password, KeyMaterial keys) {
       innerStream = output;
       
       try {
         // this will set aesKey, hmacKey, encryptionSalt, passwordVerifier
         InitializeCrypto(strength, password, keys);
       } catch (System.Exception ex) {
         throw new System.IO.IOException(ProcessingException.GetMessageText(ex));
       }
       
       output.Write(encryptionSalt, 0, encryptionSalt.Length);
       output.Write(passwordVerifier, 0, passwordVerifier.Length);
       this.bytesWritten += encryptionSalt.Length;
       this.bytesWritten += passwordVerifier.Length;
     }
     
     public int GetBytesWritten() {
       int count = bytesWritten;
       return count;
     }
     
     public void SetLeaveOpen(bool value) {
     }
     
     /// <summary>
     /// Data is handled in whole 16-byte blocks, and leftover bytes wait in blockBuffer until a
     /// later Write fills the block or FinishEncryption flushes them. With blockFill 10 and count
     /// 40, 6 bytes complete the pending block, 32 of the remaining 34 are encrypted as one chunk,
     /// and 2 stay buffered.
     /// </summary>
     public void Write(byte[] buffer, int offset, int count) {
       if (isFinished) {
         throw new System.IO.IOException("Zip AES output was already finished.");
       }
       try {
         if (blockFill > 0) {
           // Top up the pending block; encrypt and write it once it is full
           int take = 16 - blockFill;
           // If there are fewer bytes than the block needs, all of them are buffered, blockFill
           // stays below 16, and nothing is written yet.
           if (count < take) {
             take = count;
           }
           
           SystemHelper.CopyIfAny(buffer, offset, blockBuffer, blockFill, take);
           blockFill += take;
           
           if (blockFill == 16) {
             // Buffer is full, encrypt it
             aesCtr.Transform(blockBuffer);
             
             // MAC the encrypted block
             byte[] discard = new byte[blockBuffer.Length];
             hmac.TransformBlock(blockBuffer, 0, blockBuffer.Length, discard, 0);
             
             // Write out the block
             innerStream.Write(blockBuffer, 0, 16);
             
             blockFill = 0;
           }
           offset += take;
           count -= take;
         }
         if (count > 0) {
           // Largest multiple of 16 that fits in count: 37 gives 32, leaving 5 for the buffer.
           int whole = count - count % 16;
           if (whole > 0) {
             byte[] chunk = EncodingHelpers.CopyRange(buffer, offset, whole);
             // Encrypt the buffer using AES CTR, which does not require padding
             aesCtr.Transform(chunk);
             
             // Update the file MAC with the encrypted data
             hmac.TransformBlock(chunk, 0, chunk.Length, chunk, 0);
             
             // Write the encrypted data to the output stream
             innerStream.Write(chunk, 0, chunk.Length);
           }
           
           // Save the remaining bytes to the buffer
           SystemHelper.CopyIfAny(buffer, offset + whole, blockBuffer, 0, count % 16);
           // A remainder of 0 here empties the buffer.
           blockFill = count % 16;
         }
       } catch (System.Exception ex) {
         throw new System.IO.IOException(ProcessingException.GetMessageText(ex));
       }
     }
     
     /// <summary>
     /// Goes through Write so that single bytes are buffered into the same 16-byte blocks.
     /// </summary>
     public void WriteByte(int value) {
       byte[] single = new byte[1];
       single[0] = (byte)value;
       Write(single, 0, 1);
     }
     
     /// <summary>
     /// Finishes encryption if that is still needed and returns the wrapped stream, which lets
     /// CloseEntry restore its original sink; a second call does not write the MAC again.
     /// </summary>
     public IOutputStream FinishStream() {
       IOutputStream result;
       if (!isFinished) {
         FinishEncryption();
       }
       
       result = innerStream;
       return result;
     }
     
     /// <summary>
     /// The pending block is transformed whole, but only its first blockFill bytes are MACed and
     /// written, so the ciphertext is exactly as long as the data. The HMAC is then closed with an
     /// empty final block, and its first 10 bytes are appended.
     /// </summary>
     private void FinishEncryption() {
       // Encrypt and write a partial buffer if necessary
       try {
         if (this.blockFill > 0) {
           aesCtr.Transform(blockBuffer);
           
           // calculate the hmac for this block
           hmac.TransformBlock(blockBuffer, 0, blockFill, blockBuffer, 0);
           innerStream.Write(blockBuffer, 0, blockFill);
         }
         hmac.TransformFinalBlock(RunnerConstants.dlz, 0, 0);
         
         byte[] mac = CryptoHelper.GetHashValue(hmac);
         // Only 10 bytes of the HMAC value are stored, and they are counted in bytesWritten.
         innerStream.Write(mac, 0, 10);
         bytesWritten += 10;
         isFinished = true;
       } catch (System.Exception ex) {
         throw new System.IO.IOException(ProcessingException.GetMessageText(ex));
       }
     }
     
     /// <summary>
     /// Unlike FinishStream, a second call throws instead of doing nothing.
     /// </summary>
     public void Flush() {
       if (!isFinished) {
         FinishEncryption();
       } else {
         throw new System.IO.IOException("Zip AES output was already finished.");
       }
     }
     
     public void CloseStream() {
       innerStream.CloseStream();
     }
     
     /// <summary>
     /// Restore points are refused, so the caller must unwrap this stream through FinishStream
     /// before seeking back in the archive.
     /// </summary>
     public void MarkRestorePoint(string name)
     {
       throw new System.IO.IOException("Not supported.");
     }
     
     public bool RestoreToPoint(string name)
     {
       throw new System.IO.IOException("Not supported.");
     }
     
     public void RewindToMark() {
       throw new System.IO.IOException("Not supported.");
     }
     
     public bool IsNonSeekable() {
       bool result = false;
       return result;
     }
     
     /// <summary>
     /// Derives the keys for the given strength from the password into keys, then reads the salt,
     /// AES key, HMAC key and verifier back from it before building the transforms.
     /// </summary>
     private void InitializeCrypto(int strength, byte[] password, KeyMaterial keys) {
       AesStrength aesStrength = new AesStrength(strength);
       keys.DeriveKeysForSalt(password, aesStrength);
       
       this.encryptionSalt = keys.GetCachedPassword();
       aesKey = keys.GetEncryptionKey();
       this.hmacKey = keys.GetAuthKey();
       passwordVerifier = keys.GetPasswordVerifier();
       
       try {
         aesCtr = new AesCtrTransform(aesKey);
         hmac = new HmacSha1(this.hmacKey);
         hmac.Initialize();
       } catch (System.Exception ex) {
         throw new System.IO.IOException(ProcessingException.GetMessageText(ex));
       }
     }
   }
   
   /// <summary>
   /// ZIP writer over CompressorStream that writes local headers, entry data, sizes (patched in
   /// place or trailing) and the central directory, tracking archiveOffset as the position where
   /// the next record starts.
   /// </summary>
   internal sealed class ZipOutputStream : CompressorStream, IDataSink
   {
     /// <summary>
     /// When true, data descriptors carry 8-byte sizes, and Finish adds the Zip64 end record and
     /// locator.
     /// </summary>
     private bool zip64 = false;
     private string archiveComment = "";
     private KeyMaterial keyMaterial = null;
     private ZipEntry currentEntry = null;
     /// <summary>
     /// Entries already written, in order. Finish writes one central directory record for each and
     /// then sets this to null, which blocks further entries.
     /// </summary>
     private ObjectList2 entries = new ObjectList2();
     private Crc32 crc = new Crc32();
     /// <summary>
     /// The 12 encrypted header bytes of the current ZipCrypto entry; CloseEntry adds their length
     /// to the compressed size.
     /// </summary>
     internal byte[] encryptionHeader;
     
     /// <summary>
     /// Uncompressed bytes written to the current entry.
     /// </summary>
     internal long entryBytes = 0;
     /// <summary>
     /// Offset in the archive where the next local header, or the central directory, starts;
     /// CloseEntry advances it by each entry's full size.
     /// </summary>
     internal long archiveOffset = 0;
     /// <summary>
     /// Entry count and archiveOffset saved by MarkRestore and brought back by RestoreFromMark.
     /// </summary>
     private int restoreEntryCount;
     private long restoreOffset;
     
     internal string encodingName = "";
     
     public ZipOutputStream(IOutputStream output, CompressionEncoder encoder, string encoding) : base(output, encoder) {
       encodingName = encoding;
       if (encoder is IEncoder) {
         ((IEncoder)encoder).wM(this);
       }
     }
     
     public void SetComment(string comment) {
       archiveComment = comment;
     }
     
     public void SetZip64(bool enabled) {
       zip64 = enabled;
     }
     
     /// <summary>
     /// Builds the 12-byte ZipCrypto header from random bytes. For a deferred entry the last byte
     /// comes from bits 8 to 15 of dosTime; otherwise the last two bytes come from the top 16 bits
     /// of the CRC, so a reader can check the password. Each byte is then XORed with Checksum.wc(),
     /// and its plain value is passed to Checksum.wI before it is replaced.
     /// </summary>
     private void CreateEncryptionHeader(byte[] password, long crc32, int dosTime, bool deferred) {
       Checksum = new CipherKeys(password);
       encryptionHeader = new byte[12];
       using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create()) {
         random.GetBytes(encryptionHeader);
       }
       if (deferred) {
         encryptionHeader[11] = (byte)(dosTime >> 8);
       } else {
         encryptionHeader[10] = (byte)(crc32 >> 16);
         encryptionHeader[11] = (byte)(crc32 >> 24);
       }
       int i = 0;
       while (i < 12) {
         byte encrypted = (byte)(encryptionHeader[i] ^ Checksum.wc());
         Checksum.wI(encryptionHeader[i]);
         encryptionHeader[i] = encrypted;
         i++;
       }
     }
     
     public void AddEntries(ZipEntry[] existing) {
       int i = 0;
       while (i < existing.Length) {
         entries.Add(existing[i]);
         i++;
       }
     }
     
     public void SetArchiveOffset(long offset) {
       archiveOffset = offset;
     }
     
     /// <summary>
     /// An explicit flag value on the entry wins, and -1 means none was set, in which case the
     /// flags are built from the entry. An encrypted method-8 entry on a non-seekable sink, with
     /// encodingName UTF-8 and version-needed 2, gives 1 | 8 | 0x800 | 0x4 = 0x80D.
     /// </summary>
     private int ComputeFlags(ZipEntry entry) {
       if (entry.GetGeneralPurposeFlags() != -1) {
         return entry.GetGeneralPurposeFlags();
       }
       
       int flags = 0;
       if (entry.IsEncrypted()) {
         flags |= 1;
       }
       
       if (Sink.IsNonSeekable()) {
         // Bit 3 means that sizes and CRC follow the data in a data descriptor, because a
         // non-seekable sink cannot be patched afterwards.
         flags |= 8;
       }
       // Bit 11 flags file names as UTF-8, so it is set only when that is the configured charset.
       if (string.Equals(encodingName, "UTF-8", StringComparison.OrdinalIgnoreCase) || string.Equals(encodingName, "UTF8", StringComparison.OrdinalIgnoreCase)) {
         flags |= 0x800;
       }
       
       // the compression level used
       if (entry.GetCompressionMethod() == 8 || (entry.GetCompressionMethod() == 9)) {
         if (entry.GetVersionNeeded() == 1) {
           flags |= 0x6;
         } else if (entry.GetVersionNeeded() == 2) {
           flags |= 0x4;
         } else if (entry.GetVersionNeeded() == 6) {
           flags |= 0x2;
         }
       }
       
       return flags;
     }
     
     /// <summary>
     /// Records a named "restore" point together with the entry count and archiveOffset, but only
     /// on a PositivalneNixingStream sink; on other sinks nothing is recorded, and RestoreFromMark
     /// then throws.
     /// </summary>
     public void MarkRestore() {
       if (Sink is PositivalneNixingStream) {
         ((PositivalneNixingStream)Sink).MarkRestorePoint("restore");
         restoreEntryCount = (entries != null) ? entries.Count : 0;
         restoreOffset = archiveOffset;
       }
     }
     
     /// <summary>
     /// Seeks back to the "restore" point, truncates the file there, drops entries added since
     /// MarkRestore, resets archiveOffset and writes a new central directory through Finish. An
     /// open entry is abandoned by clearing currentEntry first.
     /// </summary>
     public void RestoreFromMark() {
       // restore to the preserve point.
       currentEntry = null;
       if (Sink is PositivalneNixingStream) {
         if (!((PositivalneNixingStream)Sink).RestoreToPoint("restore")) {
           throw new ProcessingException(199, "Unable to restore file.");
         }
         ((PositivalneNixingStream)Sink).FlushToPosition();
         if (entries != null) {
           entries.RemoveRange(restoreEntryCount, entries.Count - restoreEntryCount);
           archiveOffset = restoreOffset;
         }
         Finish();
       } else {
         throw new ProcessingException(199, "No restore point marked.");
       }
     }
     
     /// <summary>
     /// Writes a local header with zeroed CRC and size fields, recording a "descriptor" restore
     /// point at them so CloseEntry can fill them in, and then sets up compression and encryption
     /// for the entry's data. A still-open entry is closed first.
     /// </summary>
     public void WriteLocalHeader(ZipEntry entry)
     {
       if (entries == null) {
         throw new ProcessingException(199, "Can't put another zip entry -- stream was finished!");
       }
       
       int method = entry.GetCompressionMethod();
       // Stored entries have equal sizes.
       if (method == 0) {
         // Stored data is not compressed, so the compressed size starts out equal to the
         // uncompressed size.
         entry.SetCompressedSize(entry.GetUncompressedSize());
       }
       if (currentEntry != null) {
         CloseEntry();
       }
       // The header starts at the current archiveOffset, and the central directory later points
       // back to it.
       entry.SetLocalHeaderOffset(archiveOffset);
       
       entry.SetCompressionMethod(method);
       WriteUInt32(0x04034b50); // local file header signature
       
       WriteUInt16(entry.GetRequiredVersion());
       WriteUInt16(ComputeFlags(entry)); // flags;
       WriteUInt16(entry.GetCompressionMethodForHeader());
       WriteUInt32(entry.GetDosTime());
       
       Sink.MarkRestorePoint("descriptor");
       WriteUInt32(0);
       WriteUInt32(0);
       WriteUInt32(0);
       
       byte[] nameBytes = EncodeString(entry.GetFileName());
       
       if (entry.HasStrongEncryption()) {
         entry.AppendAesExtraData();
       }
       
       int extraLength = entry.GetExtraData().Length;
       // A Zip64 entry reserves 20 extra bytes, a 4-byte field header and two 8-byte sizes, which
       // CloseEntry fills in.
       int zip64Length = entry.GetUsesZip64() ? 20 : 0;
       
       WriteUInt16(nameBytes.Length);
       WriteUInt16(extraLength + zip64Length);
       
       Sink.Write(nameBytes, 0, nameBytes.Length);
       
       if (entry.GetUsesZip64()) {
         Sink.MarkRestorePoint("zip64header");
         WriteUInt32(0); // placeholder for the Zip64 extra field header
         WriteUInt64(0L); // reserve.
         WriteUInt64(0L); // reserve
       }
       
       Sink.Write(entry.GetExtraData(), 0, extraLength);
       
       entryBytes = 0;
       currentEntry = entry;
       
       crc.ww();
       
       // Methods 8, 98 and 12 go through the compression engine, which is reset before each
       // entry's data; other methods write raw bytes.
       switch (method) {
       case 8:
       case 98:
       case 12:
         Engine.Reset();
         break;
       }
       
       if (entry.IsEncrypted() && entry.HasStrongEncryption()) {
         // Key material is made once per stream and reused for later AES entries; its cache is
         // enabled unless the first AES entry is a directory.
         if (keyMaterial == null) {
           keyMaterial = new KeyMaterial();
           keyMaterial.SetCacheEnabled(!entry.IsDirectoryEntry());
         }
         
         // Raw encryption data on the entry is set as the cached password and turns caching on.
         if (entry.GetRawEncryptionData() != null && entry.GetRawEncryptionData().Length > 0) {
           keyMaterial.CachedPassword = entry.GetRawEncryptionData();
           keyMaterial.SetCacheEnabled(true);
         }
         
         // The sink is swapped for an AES stream, so all data until CloseEntry is encrypted;
         // CloseEntry swaps it back.
         Sink = new AesEncryptStream(Sink, entry.GetEncryptionMode(), entry.GetKeyBytes(), keyMaterial);
         base.Checksum = null; // raw
         
       } else if (entry.IsEncrypted()) {
         // For ZipCrypto, the 12-byte encrypted header goes out right after the local header,
         // before any data.
         CreateEncryptionHeader(entry.GetKeyBytes(), entry.GetCrc32(), entry.GetDosTime(), entry.IsDeferred());
         Sink.Write(encryptionHeader, 0, encryptionHeader.Length);
       } else {
         base.Checksum = null; // raw
       }
     }
     
     /// <summary>
     /// Finishes compression and works out the sizes and CRC. It then writes them either into the
     /// local header placeholders (seekable sink, entry not deferred) or as a data descriptor after
     /// the data, and adds the entry to the list.
     /// </summary>
     public void CloseEntry() {
       if (currentEntry == null) {
         throw new ProcessingException(199, "current entry is null");
       }
       
       if (currentEntry.GetCompressionMethod() == 8 || currentEntry.GetCompressionMethod() == 98 || currentEntry.GetCompressionMethod() == 12) {
         base.Finish();
       }
       
       long compressedSize;
       // The compressed size comes from the engine's total for methods 8, 98 and 12, and equals
       // entryBytes for everything else, including stored data.
       if (currentEntry.GetCompressionMethod() == 8 || currentEntry.GetCompressionMethod() == 98 || currentEntry.GetCompressionMethod() == 12) {
         compressedSize = Engine.GetTotalBytes();
       } else {
         compressedSize = entryBytes;
       }
       
       // Encryption overhead is part of the compressed size: 12 header bytes for ZipCrypto, or
       // salt plus verifier plus 10 MAC bytes for AES. ZipCrypto entries that are not deferred
       // keep the CRC they already carry, which the header was built from, and AES entries record
       // a CRC of 0.
       if (currentEntry.GetKeyBytes().Length > 0 && currentEntry.IsEncrypted()) {
         if (!currentEntry.HasStrongEncryption()) {
           if (currentEntry.IsDeferred()) {
             currentEntry.SetCrc32(crc.wM());
           }
           compressedSize += encryptionHeader.Length;
         } else {
           AesEncryptStream aesStream = (AesEncryptStream)Sink;
           // The AES stream must be unwrapped before seeking back, because it refuses restore
           // points; unwrapping also writes its MAC.
           Sink = aesStream.FinishStream();
           compressedSize += aesStream.GetBytesWritten();
           currentEntry.SetCrc32(0L);
         }
       } else {
         currentEntry.SetCrc32(crc.wM());
       }
       
       currentEntry.SetUncompressedSize(entryBytes);
       currentEntry.SetCompressedSize(compressedSize);
       // Advances past the data and the local header: 30 fixed bytes plus the name, the extra data
       // and the 20-byte Zip64 reserve. For an unencrypted entry with a 5-byte name, no extra data
       // and 100 compressed bytes, archiveOffset grows by 135.
       archiveOffset += compressedSize;
       archiveOffset += 30 + EncodeString(currentEntry.GetFileName()).Length + currentEntry.GetExtraData().Length + (currentEntry.GetUsesZip64() ? 20:0);
       
       // Seeks back to the descriptor placeholder when the sink allows it and the entry is not
       // deferred, and remembers the current end for RewindToMark.
       bool rewound = !currentEntry.IsDeferred() && Sink.RestoreToPoint("descriptor");
       
       // Descriptor path: signature, CRC, then both sizes as 8 bytes each with zip64 or 4 bytes
       // otherwise, adding 16 or 24 bytes to archiveOffset.
       if (currentEntry.IsDeferred() || !rewound) {
         WriteUInt32(0x08074b50); // data descriptor signature
         WriteUInt32((int)currentEntry.GetCrc32());
         
         if (zip64) {
           // ZIP64 format
           WriteUInt64(compressedSize);
           WriteUInt64(entryBytes);
         } else {
           WriteUInt32((int)compressedSize);
           WriteUInt32((int)entryBytes);
         }
         archiveOffset += 16;
         if (zip64) {
           archiveOffset += 8; // long vs int
         }
         Sink.Flush();
         // The descriptor length, 24 or 16, is stored through SetDiskNumber.
         currentEntry.SetDiskNumber(zip64 ? 24 : 16);
       } else {
         // Placeholder path: the sink sits at the CRC field of the local header, so the CRC and
         // both sizes overwrite the three zeroed words, and RewindToMark then returns to the end
         // of the entry.
         if (rewound) {
           WriteUInt32((int)currentEntry.GetCrc32());
           if (!currentEntry.GetUsesZip64()) {
             WriteUInt32((int)compressedSize);
             WriteUInt32((int)entryBytes);
           } else {
             // Zip64 entries put -1 in both size fields, seek back to the end, then seek to the
             // reserved extra field and write ID 1, length 16 and the two 8-byte sizes. The second
             // RestoreToPoint saves the same end position again, so the final RewindToMark still
             // lands at the end.
             WriteUInt32(-1);
             WriteUInt32(-1);
             Sink.RewindToMark();
             Sink.RestoreToPoint("zip64header");
             WriteUInt16(1); // preferred header ID
             WriteUInt16(16); // data size
             WriteUInt64(entryBytes);
             WriteUInt64(compressedSize);
           }
           Sink.RewindToMark();
         }
       }
       
       entries.Add(currentEntry);
       currentEntry = null;
     }
     
     /// <summary>
     /// Stored data goes to the sink as is (ZipCrypto encrypts it in place), method 12 is fed to
     /// the engine in blocks, and other methods go through the base compressor. entryBytes counts
     /// input bytes, not output bytes.
     /// </summary>
     public override void WriteChunks(byte[] buffer, int offset, int count) {
       if (currentEntry == null) {
         throw new ProcessingException(199, "current entry is null");
       }
       
       // Only unencrypted or deferred entries pass their data to crc, which matches the cases
       // where CloseEntry takes its CRC from it.
       if (currentEntry.GetKeyBytes().Length == 0 || currentEntry.IsDeferred()) {
         crc.j(buffer, offset, count);
       }
       
       // Write directly if stored.
       if (currentEntry.GetCompressionMethod() == 0) {
         if (currentEntry.IsZipCryptoEncrypted()) {
           int i = offset;
           // Each byte is replaced in buffer, so the caller's array holds ciphertext afterwards.
           while (i < offset+count) {
             byte encrypted = (byte)(buffer[i] ^ base.Checksum.wc());
             base.Checksum.wI(buffer[i]);
             buffer[i] = encrypted;
             i++;
           }
         }
         Sink.Write(buffer, offset, count);
       } else if (currentEntry.GetCompressionMethod() == 12) {
         CompressInBlocks(buffer, offset, count);
       } else {
         base.WriteChunks(buffer, offset, count);
       }
       
       entryBytes += count;
     }
     
     /// <summary>
     /// Feeds the engine at most 1000 bytes at a time, so 2500 bytes go in as 1000, 1000 and 500.
     /// </summary>
     private void CompressInBlocks(byte[] buffer, int offset, int count) {
       while (count > 0) {
         int size = count < 1000 ? count : 1000;
         Engine.SetInput(buffer, offset, size);
         Engine.Compress(null, 0, 0);
         offset += size;
         count -= size;
       }
     }
     
     /// <summary>
     /// Called by BufferedOutputStream for every block it writes; any exception from XorKeystream
     /// is dropped, so it never stops that write.
     /// </summary>
     public void WriteSafe(byte[] buffer, int offset, int count)
     {
       try {
         XorKeystream(buffer, count);
       } catch (System.Exception) {}
     }
     
     /**
     * Converts to byte array for a string that is encoded as the
     * encoding associated with the zip file.
     **/
     private byte[] EncodeString(string text) {
       byte[] bytes;
       try {
         // An empty encodingName uses the default encoding, and an unknown charset becomes an
         // IOException.
         if (!encodingName.Equals("")) {
           bytes = EncodingHelpers.EncodeWithCharset(text, encodingName);
         } else {
           bytes = EncodingHelpers.GetBytesDefault(text);
         }
         return bytes;
       } catch (ProcessingException) {
         throw new System.IO.IOException("Invalid encoding " + encodingName + ".");
       }
     }
     
     /// <summary>
     /// Both the entry and the stream must be in Zip64 mode before a central directory field may
     /// overflow into the Zip64 extra field.
     /// </summary>
     private void RequireZip64(ZipEntry entry) {
       if (!entry.GetUsesZip64()) {
         throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
       }
       
       if (!this.zip64) {
         throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
       }
     }
     
     /// <summary>
     /// Writes the Zip64 end of central directory record and its locator. archiveOffset is not
     /// advanced while the central directory is written, so it still holds the directory's start,
     /// and archiveOffset + directorySize is where this record begins.
     /// </summary>
     public void WriteZip64EndRecord(int entryCount, int directorySize) {
       WriteUInt32(0x06064b50); // Zip64 end of central directory record
       
       WriteUInt64(44L); // size of zip64 end of central directory record
       WriteUInt16(45); // version made by
       WriteUInt16(45); // version needed
       WriteUInt64(0L); // number of this disk
       WriteUInt64(entryCount);  // total number of entries on this disk
       WriteUInt64(entryCount);  // total number of entries
       WriteUInt64(directorySize);  // size of central directory
       WriteUInt64(archiveOffset); // offset of start central directory
       
       WriteUInt32(0x07064b50); // Zip64 end of central directory locator
       WriteUInt32(0);  // number of first disk
       
       WriteUInt64(archiveOffset + directorySize);  // offset of eocd
       WriteUInt32(1);  // total number of disk
     }
     
     /// <summary>
     /// Writes the central directory and end records once; a second call returns at once because
     /// entries is null. Any open entry is closed first.
     /// </summary>
     public override void Finish() {
       if (entries == null) {
         return;
       }
       if (currentEntry != null) { CloseEntry(); }
       
       byte[] commentBytes = EncodeString(archiveComment);
       
       int directorySize = 0;
       
       int index = 0;
       while (index < entries.ItemCount()) {
         ZipEntry entry = (ZipEntry)entries.ItemAt(index);
         
         int zip64Extra = 0;
         
         int method = entry.GetCompressionMethodForHeader();
         
         WriteUInt32(0x02014b50); // central file header signature
         WriteUInt16(entry.GetRequiredVersion());
         WriteUInt16(entry.GetRequiredVersion());
         WriteUInt16(ComputeFlags(entry));
         WriteUInt16((short)method);
         WriteUInt32(entry.GetDosTime());
         WriteUInt32((int)entry.GetCrc32());
         
         long compressedSize = entry.GetCompressedSize();
         // Each field above Zip32MaxValue is written as -1 and adds 8 bytes to the Zip64 extra
         // field; the -1 for the header offset is written further down.
         if (compressedSize > Zip64Limits.Zip32MaxValue) {
           RequireZip64(entry);
           WriteUInt32(-1);
           zip64Extra += 8;
         } else {
           WriteUInt32((int)compressedSize);
         }
         
         long uncompressedSize = entry.GetUncompressedSize();
         if (uncompressedSize > Zip64Limits.Zip32MaxValue) {
           RequireZip64(entry);
           WriteUInt32(-1);
           zip64Extra += 8;
         } else {
           WriteUInt32((int)uncompressedSize);
         }
         
         long headerOffset = entry.GetLocalHeaderOffset();
         if (headerOffset > Zip64Limits.Zip32MaxValue) {
           RequireZip64(entry);
           zip64Extra += 8;
         }
         // The extra field needs a 4-byte header when any field overflowed, so two overflowing
         // sizes give 8 + 8 + 4 = 20 bytes with a data length of 16.
         if (zip64Extra > 0) {
           zip64Extra += 4; // include marker extra
         }
         
         byte[] nameBytes = EncodeString(entry.GetFileName());
         
         WriteUInt16(nameBytes.Length);
         byte[] extra = entry.GetExtraData();
         WriteUInt16(extra.Length + zip64Extra);
         byte[] entryComment = EncodeString(entry.GetComment());
         WriteUInt16(entryComment.Length);
         WriteUInt16(0); // disk number start
         WriteUInt16(entry.IsPlaceholder() ? 1:0); // internal file attr
         
         // Names ending in "/" must carry attribute bit 0x10; otherwise the write stops with an
         // IOException.
         if (entry.GetFileName().EndsWith("/") && ((entry.GetExternalAttributes() & 0x10)==0)) {
           throw new System.IO.IOException("Mismatch in directory attribute.");
         }
         WriteUInt32(entry.GetExternalAttributes()); // external file attr
         
         if (headerOffset > Zip64Limits.Zip32MaxValue) {
           WriteUInt32(-1);
         } else {
           WriteUInt32((int)headerOffset);
         }
         
         Sink.Write(nameBytes, 0, nameBytes.Length);
         if (zip64Extra > 0) {
           WriteUInt16(0x1); // Zip64 extra
           WriteUInt16(zip64Extra - 4);
           // Overflowed values follow the field header in the order uncompressed, compressed,
           // offset, and only the values that overflowed are present.
           if (uncompressedSize > Zip64Limits.Zip32MaxValue) {
             WriteUInt64(uncompressedSize);
           }
           if (compressedSize > Zip64Limits.Zip32MaxValue) {
             WriteUInt64(compressedSize);
           }
           if (headerOffset > Zip64Limits.Zip32MaxValue) {
             WriteUInt64(headerOffset);
           }
         }
         Sink.Write(extra, 0, extra.Length);
         Sink.Write(entryComment, 0, entryComment.Length);
         // Length of the central record: 46 fixed bytes plus the name, the Zip64 extra, the extra
         // data and the comment.
         directorySize += 46 + nameBytes.Length + zip64Extra + extra.Length + entryComment.Length;
         index++;
       }
       
       if (zip64) {
         WriteZip64EndRecord(entries.ItemCount(), directorySize);
       }
       
       WriteUInt32(0x06054b50); // end of central directory signature
       WriteUInt16(0);
       WriteUInt16(0);
       // Counts of 0xfffe or more are written as -1, which is 0xFFFF in the 16-bit field, leaving
       // the true count to the Zip64 record.
       int entryCount = (entries.ItemCount() < 0xfffe) ? entries.ItemCount(): -1;
       WriteUInt16((short)entryCount);
       WriteUInt16((short)entryCount);
       WriteUInt32(directorySize);
       // The directory offset in the end record becomes -1 once archiveOffset passes
       // Zip64Threshold.
       int offset = archiveOffset > Zip64Limits.Zip64Threshold ? -1 : (int)archiveOffset;
       WriteUInt32(offset);
       WriteUInt16(commentBytes.Length);
       Sink.Write(commentBytes, 0, commentBytes.Length);
       Sink.Flush();
       entries = null; // prevent repeating to write central directory
     }
     
     /// <summary>
     /// Finishes the archive and closes the sink even if Finish throws.
     /// </summary>
     public override void Flush() {
       try {
         Finish();
       } finally {
         Sink.CloseStream();
       }
     }
   }
   
   /// <summary>
   /// Adapts IArchiveOutput calls to a ZipOutputStream that writes through a
   /// PositivalneNixingStream on a random-access file, so local headers can be patched in place.
   /// </summary>
   internal sealed class ZipEntryWriter : IArchiveOutput
   {
     private ZipOutputStream output;
     
     public void AddEntries(ZipEntry[] existing)
     {
       this.output.AddEntries(existing);
     }
     
     public void SetZip64(bool enabled)
     {
       this.output.SetZip64(enabled);
     }
     
     public void SetArchiveOffset(long offset) {
       this.output.SetArchiveOffset(offset);
     }
     
     public void WriteShort(int value) {
       this.output.WriteHeader(value);
     }
     
     public void SetLeaveOpen(bool value) {
       this.output.Sink.SetLeaveOpen(value);
     }
     
     public ZipEntryWriter(RandomAccessFile file, CompressionEncoder encoder, string encoding) {
       this.output = new ZipOutputStream(new PositivalneNixingStream(file), encoder, encoding);
     }
     
     public void BeginEntry(ZipEntry entry) {
       this.output.WriteLocalHeader(entry);
     }
     
     public void CloseEntry() {
       this.output.CloseEntry();
     }
     
     public void Write(byte[] buffer, int offset, int count) {
       this.output.WriteChunks(buffer, offset, count);
     }
     
     public void WriteByte(int value) {
       byte[] single = new byte[1];
       single[0] = (byte)value;
       Write(single, 0, 1);
     }
     
     public void WriteCentralDirectory() {
       output.Finish();
     }
     
     /// <summary>
     /// Flush on the stream writes the central directory if it has not been written yet, and then
     /// closes the sink.
     /// </summary>
     public void Finish() {
       output.Flush();
     }
     
     public void SetComment(string comment)
     {
       this.output.SetComment(comment);
     }
     
     public void MarkRestore() {
       output.MarkRestore();
     }
     
     public void RestoreFromMark() {
       output.RestoreFromMark();
     }
   }
   
   /// <summary>
   /// Writes straight to a random-access file and supports named restore points, which are file
   /// positions; names can repeat, and the newest match wins.
   /// </summary>
   internal sealed class PositivalneNixingStream : IOutputStream
   {
     /// <summary>
     /// When true, CloseStream also closes the channel; SetLeaveOpen sets it.
     /// </summary>
     private bool closeChannel = false;
     private RandomAccessFile channel;
     
     /// <summary>
     /// Position saved by the last RestoreToPoint call, whether or not a match was found;
     /// RewindToMark seeks back to it.
     /// </summary>
     internal long markPosition = 0L;
     internal ObjectList2 markNames = new ObjectList2();
     internal ObjectList2 markPositions = new ObjectList2();
     
     public void SetLeaveOpen(bool value) {
       this.closeChannel = value;
     }
     
     public PositivalneNixingStream(RandomAccessFile file) {
       channel = file;
     }
     
     public void Write(byte[] buffer, int offset, int count) {
       channel.WriteBytes(buffer, offset, count);
     }
     
     public void WriteByte(int value) {
       channel.WriteByte(value);
     }
     public void Flush() {}
     /// <summary>
     /// Cuts the file at the current position, dropping any older bytes past it, and closes the
     /// channel when closeChannel is set.
     /// </summary>
     public void CloseStream() {
       try {
               channel.Truncate(channel.GetPosition());
       } finally {
               if (closeChannel) {
                       channel.Close();
               }
       }
     }
     
     public void MarkRestorePoint(string name)
     {
       markNames.Add(name);
       this.markPositions.Add(channel.GetPosition());
     }
     
     /// <summary>
     /// Saves the current position, then seeks to the most recently recorded position with the
     /// given name; it returns false without moving when that name was never marked.
     /// </summary>
     public bool RestoreToPoint(string name)
     {
       markPosition = channel.GetPosition();
       int i = markNames.ItemCount()-1;
       while (i >= 0) {
         if (((string)markNames.ItemAt(i)).Equals(name)) {
           channel.Seek((long)this.markPositions.ItemAt(i));
           return true;
         }
         i--;
       }
       
       return false;
     }
     /// <summary>
     /// Truncates at the current position, so after RestoreToPoint this drops everything written
     /// since that mark.
     /// </summary>
     public void FlushToPosition() {
       channel.Truncate(channel.GetPosition());
     }
     
     public void RewindToMark() {
       channel.Seek(markPosition);
     }
     /// <summary>
     /// Always reports seekable, so entries on this stream get their CRC and sizes patched into the
     /// local header.
     /// </summary>
     public bool IsNonSeekable() { return false; }
   }
   
   /// <summary>
   /// Adapts IArchiveOutput calls to a ZipOutputStream that writes through a BufferedOutputStream
   /// over a StreamWrapper2.
   /// </summary>
   internal sealed class ZipDeflateOutput : StreamWrapper2, IArchiveOutput
   {
     protected internal ZipOutputStream zipStream;
     
     /// <summary>
     /// Leaves zipStream null, so every forwarding method needs the other constructor.
     /// </summary>
     public ZipDeflateOutput() {}
     
     public void SetArchiveOffset(long offset) {
       this.zipStream.SetArchiveOffset(offset);
     }
     
     public ZipDeflateOutput(StreamWrapper2 output, CompressionEncoder encoder, string encoding, IDataSink sink) {
       this.zipStream = new ZipOutputStream(new BufferedOutputStream(output, sink), encoder, encoding);
     }
     
     public void SetZip64(bool enabled)
     {
       this.zipStream.SetZip64(enabled);
     }
     
     public void WriteShort(int value) {
       this.zipStream.WriteHeader(value);
     }
     
     public void SetLeaveOpen(bool value) {
       this.zipStream.Sink.SetLeaveOpen(value);
     }
     
     public void BeginEntry(ZipEntry entry)
     {
       this.zipStream.WriteLocalHeader(entry);
     }
     
     public void CloseEntry() {
       this.zipStream.CloseEntry();
     }
     
     public override void WriteBlock(byte[] buffer, int offset, int count) {
       this.zipStream.WriteChunks(buffer, offset, count);
     }
     
     public override void WriteValue(int value) {
       byte[] single = new byte[1];
       single[0] = (byte)value;
       WriteBlock(single, 0, 1);
     }
     
     public void WriteCentralDirectory() {
       zipStream.Finish();
     }
     
     /// <summary>
     /// Closing writes the central directory if needed and then closes the sink.
     /// </summary>
     public override void CloseStream() {
       zipStream.Flush();
     }
     
     public void SetComment(string comment)
     {
       this.zipStream.SetComment(comment);
     }
   }
   
   /// <summary>
   /// Buffers single bytes up to 1000 and passes all output to blockOutput and to
   /// dataSink.WriteSafe, either of which may be null. Restore points work only when there is no
   /// dataSink and the base stream can seek.
   /// </summary>
   internal sealed class BufferedOutputStream : IOutputStream
   {
     private StreamWrapper2 blockOutput;
     private IDataSink dataSink;
     
     internal ObjectList2 names = new ObjectList2();
     internal ObjectList2 positions = new ObjectList2();
     
     internal long seekStart = 0L;
     internal byte[] buffer = new byte[1000];
     internal int bufferCount = 0;
     private bool closeOnFinish = false;
     
     public BufferedOutputStream(StreamWrapper2 output, IDataSink sink)
     {
       blockOutput = output;
       dataSink = sink;
     }
     
     public void SetLeaveOpen(bool value)
     {
       closeOnFinish = value;
     }
     
     /// <summary>
     /// Pending single bytes are sent first so that bytes leave in the order they were written;
     /// Write(null, 0, 0) only flushes that buffer.
     /// </summary>
     public void Write(byte[] data, int offset, int count) {
       if (bufferCount != 0) {
         if (blockOutput != null) {
           blockOutput.WriteBlock(buffer, 0, bufferCount);
         }
         if (dataSink != null) {
           dataSink.WriteSafe(buffer, 0, bufferCount);
         }
         bufferCount = 0;
       }
       
       if (count != 0) {
         if (blockOutput != null) {
           blockOutput.WriteBlock(data, offset, count);
         }
         if (dataSink != null) {
           dataSink.WriteSafe(data, offset, count);
         }
       }
     }
     
     /// <summary>
     /// A full 1000-byte buffer is sent before the new byte is stored, so the buffer never holds
     /// more than 1000 bytes.
     /// </summary>
     public void WriteByte(int value) {
       if (bufferCount == buffer.Length) {
         if (blockOutput != null) {
           blockOutput.WriteBlock(buffer, 0, buffer.Length);
         }
         if (dataSink != null) {
           dataSink.WriteSafe(buffer, 0, buffer.Length);
         }
         bufferCount = 0;
       }
       buffer[bufferCount++] = (byte)value;
     }
     
     public void Flush() {
       Write(null, 0, 0); // flush all remains
       if (blockOutput != null) {
         blockOutput.FlushStream();
       }
     }
     
     /// <summary>
     /// Sends the remaining bytes; blockOutput is closed only when closeOnFinish is set.
     /// </summary>
     public void CloseStream() {
       Write(null, 0, 0); // flush all remains
       
       if (blockOutput != null) {
         if (closeOnFinish) {
           blockOutput.CloseStream();
         }
       }
     }
     
     /// <summary>
     /// Without a dataSink, this flushes and then records the base stream's position under name;
     /// with a dataSink, or without a blockOutput, nothing is recorded.
     /// </summary>
     public void MarkRestorePoint(string name)
     {
       if (blockOutput != null && dataSink == null) {
         Write(null, 0, 0); // flush all remains
         this.names.Add(name);
         this.positions.Add(blockOutput.BaseStream.Position);
       }
     }
     
     public bool RestoreToPoint(string name)
     {
       // With a dataSink, no blockOutput or a non-seekable base stream, it returns false, so
       // ZipOutputStream writes a data descriptor. Otherwise it saves the current position for
       // RewindToMark and seeks to the newest matching mark.
       if (dataSink != null || blockOutput == null || !blockOutput.BaseStream.CanSeek) {
         return false;
       } else {
         Write(null, 0, 0); // flush all remains
         seekStart = blockOutput.BaseStream.Position;
         int i = this.names.ItemCount()-1;
         while (i >= 0) {
           if (((string)this.names.ItemAt(i)).Equals(name)) {
             blockOutput.BaseStream.Seek((long)this.positions.ItemAt(i), SeekOrigin.Begin);
             return true;
           }
           i--;
         }
         return false;
       }
     }
     public void RewindToMark() {
       if (dataSink != null || blockOutput == null || !blockOutput.BaseStream.CanSeek) {
         return;
       } else {
         Write(null, 0, 0); // flush all remains
         blockOutput.BaseStream.Seek(seekStart, SeekOrigin.Begin);
       }
     }
     /// <summary>
     /// True in exactly the cases where RestoreToPoint refuses, which makes ComputeFlags set bit 3.
     /// </summary>
     public bool IsNonSeekable() {
       if (dataSink != null || blockOutput == null || !blockOutput.BaseStream.CanSeek) {
         return true;
       } else {
         return false;
       }
     }
   }
}
