/*
 * Reads ZIP archives and rewrites them without chosen entries. ZipArchive2 scans backward from the
 * end for the end-of-central-directory record and follows it, and the Zip64 records when 32-bit
 * fields are saturated, to the central directory, building one ZipEntry per central header.
 * OpenEntryStream later checks an entry's local header against that ZipEntry and stacks a range
 * stream, an optional decryption layer such as DecryptingStream, and a stored or decompressing
 * layer such as StoredEntryStream. RewriteArchive writes a copy without deleted entries, patching
 * offsets and counts, then swaps it in and re-reads the directory. The cursor of Reader and the
 * scratch field ZipExtraData are shared by these methods.
 */
using System;
using System.IO;

namespace FormulaEngine
{
  /// <summary>
  /// Holds one entry's header fields: ReadCentralDirectory fills it, and ValidateLocalHeader,
  /// OpenEntryStream and RewriteArchive read it back. Sizes, CRC and local header offset start at
  /// -1 to mean not yet known.
  /// </summary>
  internal sealed class ZipEntry
  {
    private string fileName;
    private string keyText;
    private string keyData;
    /// <summary>
    /// Key strength code 1, 2 or 3, taken from the AES extra field or from the encryption header
    /// parsed by ParseEncryptionFlags.
    /// </summary>
    private int encryptionMode;
    private int externalAttributes;
    /// <summary>
    /// 0 for no or traditional encryption, 1 when ParseEncryptionFlags saw format 2, 2 when the
    /// stored method was 99 or SetStrongEncryption or SetEncryptionMode ran.
    /// </summary>
    private int encryptionType;
    private int compressionMethod;
    private int versionNeeded;
    private int diskNumber;
    private long crc32;
    private long uncompressedSize;
    private long compressedSize;
    private bool isDirectoryEntry;
    private bool isEncrypted;
    private bool isPlaceholder;
    private bool isDeferred;
    private long lastModified;
    /// <summary>
    /// Packed DOS date and time; when nonzero it takes precedence over lastModified in GetDosTime
    /// and GetLastModified.
    /// </summary>
    private int dosTime;
    private int generalPurposeFlags;
    private int versionMadeBy;
    private bool usesZip64;
    private byte[] extraData;
    private byte[] rawEncryptionData;
    private string comment;
    public long localHeaderOffset;
    private int entryIndex;
    private int aesVersion;

    public ZipEntry(string fileName) {
      this.fileName = fileName;
      this.keyText = "";
      this.keyData = "";
      this.encryptionMode = 0;
      this.externalAttributes = 0;
      this.encryptionType = 0;
      // Method 8 and flags -1 are defaults only; ReadCentralDirectory overwrites them from the
      // central header, except that a method-99 entry keeps 8 until its AES extra field is parsed.
      this.compressionMethod = 8;
      this.versionNeeded = 4;
      this.diskNumber = 0;
      this.crc32 = -1L;
      this.uncompressedSize = -1L;
      this.compressedSize = -1L;
      this.isDirectoryEntry = false;
      this.isEncrypted = false;
      this.isPlaceholder = false;
      this.isDeferred = false;
      lastModified = 0L;
      this.dosTime = 0;
      this.generalPurposeFlags = -1;
      this.versionMadeBy = 20;
      this.usesZip64 = false;
      this.extraData = new byte[0];
      this.rawEncryptionData = null;
      this.comment = "";
      this.localHeaderOffset = -1L;
      this.entryIndex = -1;
      this.aesVersion = 0;
    }

    public bool GetUsesZip64()
    {
      bool result = usesZip64;
      return result;
    }

    public void SetUsesZip64(bool value)
    {
      usesZip64 = value;
    }

    public string GetFileName()
    {
      string result = this.fileName;
      return result;
    }

    public int GetCompressionMethod()
    {
      int result = compressionMethod;
      return result;
    }

    public void SetCompressionMethod(int value)
    {
      compressionMethod = value;
    }

    public int GetVersionNeeded()
    {
      int result = versionNeeded;
      return result;
    }

    public void SetVersionNeeded(int value)
    {
      versionNeeded = value;
    }

    /// <summary>
    /// Headers store 99 for strongly encrypted entries while the real method sits in the extra
    /// field, so ValidateLocalHeader compares the local header against this value rather than
    /// compressionMethod.
    /// </summary>
    public int GetCompressionMethodForHeader()
    {
      bool strong = this.HasStrongEncryption();
      int result;
      if(!strong) {
        result = compressionMethod;
      }
      else {
        result = 99;
      }
      return result;
    }

    public long GetCrc32()
    {
      long result = crc32;
      return result;
    }

    public void SetCrc32(long value)
    {
      crc32 = value;
    }

    public bool IsDeferred()
    {
      bool result = isDeferred;
      return result;
    }

    public void SetIsDeferred(bool value)
    {
      isDeferred = value;
    }

    public long GetUncompressedSize()
    {
      long result = uncompressedSize;
      return result;
    }

    public void SetUncompressedSize(long value)
    {
      uncompressedSize = value;
    }

    public long GetCompressedSize()
    {
      long result = compressedSize;
      return result;
    }

    public void SetCompressedSize(long value)
    {
      compressedSize = value;
    }

    public bool IsEncrypted()
    {
      bool result = isEncrypted;
      return result;
    }

    public void SetIsEncrypted(bool value)
    {
      isEncrypted = value;
    }

    public bool HasStrongEncryption()
    {
      bool result = encryptionType == 2;
      return result;
    }

    /// <summary>
    /// True only when encryptionType is 2 and the AES extra field carried version 2;
    /// OpenEntryStream then turns CRC verification off.
    /// </summary>
    public bool UsesAesVersion2()
    {
      bool result;
      bool check = encryptionType == 2;
      if(check == true) {
        check = this.aesVersion == 2;
      }
      result = check;
      return result;
    }

    public bool IsZipCryptoEncrypted()
    {
      bool result;
      bool check = isEncrypted == true;
      if(check == true) {
        check = encryptionType == 0;
      }
      result = check;
      return result;
    }

    public void SetStrongEncryption(bool value)
    {
      encryptionType = (value) ? 2 : 0;
    }

    public bool HasAnyStrongEncryption()
    {
      // Covers both encryption type codes: 2, and 1 when paired with a mode of 1 to 3.
      bool result = this.HasStrongEncryption() || this.IsAesEncrypted();
      return result;
    }

    public bool IsAesEncrypted()
    {
      bool result;
      bool check = encryptionType == 1;
      if(check == true) {
        // A format-2 header with an unrecognised algorithm id leaves encryptionType at 1 but mode
        // at 0, so this stays false for it.
        check = encryptionMode == 1 || encryptionMode == 2 || encryptionMode == 3;
      }
      result = check;
      return result;
    }

    public void SetEncryptionMode(int mode)
    {
      // Always switches to type 2; mode values other than 1, 2 or 3 leave encryptionMode as it
      // was.
      encryptionType = 2;
      bool check = mode != 1;
      if(!check) {
        encryptionMode = 1;
      }
      else {
        check = mode != 2;
        if(!check) {
          encryptionMode = 2;
        }
        else {
          check = mode != 3;
          if(!check) {
            encryptionMode = 3;
          }
        }
      }
    }

    public int GetEncryptionMode()
    {
      int result = encryptionMode;
      return result;
    }

    public bool IsDirectoryEntry()
    {
      bool result = isDirectoryEntry;
      return result;
    }

    public void SetIsDirectoryEntry(bool value)
    {
      isDirectoryEntry = value;
    }

    public byte[] GetRawEncryptionData()
    {
      byte[] result = rawEncryptionData;
      return result;
    }

    public void SetRawEncryptionData(byte[] value)
    {
      rawEncryptionData = value;
    }

    public void SetKeyText(string value)
    {
      this.keyText = value;
    }

    public void SetKeyData(string value)
    {
      this.keyData = value;
    }

    /// <summary>
    /// An empty keyData yields an empty array. Otherwise a nonempty keyText names the charset used
    /// to encode keyData, and an empty one selects the default encoding.
    /// </summary>
    public byte[] GetKeyBytes()
    {
      byte[] result;
      bool check = this.keyData.Equals("");
      if(check == true) {
        result = new byte[0];
        return result;
      }
      check = this.keyText.Equals("");
      if(check == true) {
        result = EncodingHelpers.GetBytesDefault(this.keyData);
        return result;
      }
      result = EncodingHelpers.EncodeWithCharset(this.keyData, this.keyText);
      return result;
    }

    public void SetGeneralPurposeFlags(int value)
    {
      this.generalPurposeFlags = value;
    }

    public int GetGeneralPurposeFlags()
    {
      int result = this.generalPurposeFlags;
      return result;
    }

    public byte[] GetExtraData()
    {
      byte[] result = extraData;
      return result;
    }

    public void SetExtraData(byte[] value)
    {
      extraData = value;
    }

    public void SetEntryIndex(int value)
    {
      this.entryIndex = value;
    }

    public long GetLocalHeaderOffset()
    {
      long result = localHeaderOffset;
      return result;
    }

    public void SetLocalHeaderOffset(long value)
    {
      localHeaderOffset = value;
      // Only ever raises the Zip64 flag; setting an offset back under the limit does not clear it.
      bool large = localHeaderOffset > Zip64Limits.Zip32MaxValue;
      if(large == true) {
        this.SetUsesZip64(true);
      }
    }

    public int GetExternalAttributes()
    {
      int result = externalAttributes;
      return result;
    }

    public void SetExternalAttributes(int value)
    {
      externalAttributes = value;
    }

    public bool IsPlaceholder()
    {
      bool result = isPlaceholder;
      return result;
    }

    public void SetIsPlaceholder(bool value)
    {
      isPlaceholder = value;
    }

    public string GetComment()
    {
      string result = comment;
      return result;
    }

    public void SetComment(string value)
    {
      comment = value;
    }

    public int GetRequiredVersion()
    {
      // Zip64 entries report 45; others report the value given to SetVersionMadeBy, which
      // ReadCentralDirectory fills from the header's version-needed field.
      bool zip64 = usesZip64;
      int result;
      if(zip64) {
        result = 45;
      }
      else {
        result = this.versionMadeBy;
      }
      return result;
    }

    public void SetVersionMadeBy(int value)
    {
      this.versionMadeBy = value;
    }

    public void SetDiskNumber(int value)
    {
      diskNumber = value;
    }

    public void ParseAesExtraData(byte[] data)
    {
      // Expects exactly 7 bytes: a 2-byte version at offset 0, the mode byte at 4 and the real
      // compression method at 5 and 6; bytes 2 and 3 are not read. A missing field arrives from
      // FindExtraField as an empty array and fails the length test.
      bool check;
      check = data.Length == 7;
      if(check != true) {
        throw new System.IO.IOException("AES: Unrecognized format for extra data.");
      }
      this.aesVersion = ZipArchive2.ReadUInt16LE(data, 0);
      check = this.aesVersion == 1 || this.aesVersion == 2;
      if(!check) {
        throw new System.IO.IOException(string.Concat(new object[] {
                        "AES: Unknown specification. [", this.aesVersion, "]"}));
      }
      encryptionMode = (int)data[4];
      // This replaces the default method the entry kept because its header said 99.
      this.SetCompressionMethod(ZipArchive2.ReadUInt16LE(data, 5));
    }

    /// <summary>
    /// Reads four 16-bit fields but uses only the first two; the last two are read and discarded,
    /// so input shorter than 8 bytes throws. Only format 2 changes state, and each of the three
    /// algorithm ids maps to mode 1, 2 or 3; an unknown id leaves the mode unchanged.
    /// </summary>
    public void ParseEncryptionFlags(byte[] data)
    {
      bool check;
      int format = ZipArchive2.ReadUInt16LE(data, 0);
      int algorithmId = ZipArchive2.ReadUInt16LE(data, 2);
      ZipArchive2.ReadUInt16LE(data, 4);
      ZipArchive2.ReadUInt16LE(data, 6);
      check = format == 2;
      if(check == true) {
        encryptionType = 1;
        check = algorithmId == 26126;
        if(check == true) {
          encryptionMode = 1;
        }
        else {
          check = algorithmId == 26127;
          if(check == true) {
            encryptionMode = 2;
          }
          else {
            check = algorithmId == 26128;
            if(check == true) {
              encryptionMode = 3;
            }
          }
        }
      }
    }

    public void AppendAesExtraData()
    {
      // Builds an 11-byte record from a fixed template in which only byte 8 (mode) and bytes 9 and
      // 10 (method, low byte first) vary; method 8 gives 8 and 0. The record is appended after
      // existing extra data, so a second call adds a second copy.
      byte[] header = new byte[]{0x01, 0x99, 0x07, 0, 0x02, 0, 0x41, 0x45,
        0, 0, 0};
      header[8] = (byte)encryptionMode;
      header[9] = (byte)(compressionMethod & 255);
      header[10] = (byte)((compressionMethod >> 8) & 255);
      byte[] combined = new byte[extraData.Length + 11];
      Array.Copy(extraData, 0, combined, 0, extraData.Length);
      Array.Copy(header, 0, combined, extraData.Length, 11);
      extraData = combined;
    }

    /// <summary>
    /// Returns the stored packed value when set. Otherwise it converts lastModified and packs year
    /// minus 1980 into bits 25-31, month 21-24, day 16-20, hour 11-15, minute 5-10 and seconds
    /// halved into 0-4, so odd seconds round down. Years before 1980 give 0, which
    /// ValidateLocalHeader treats as no time.
    /// </summary>
    public int GetDosTime()
    {
      System.DateTime time;
      bool check = this.dosTime == 0;
      int result;
      if(!check) {
        result = this.dosTime;
      }
      else {
        time = new System.DateTime(UnixTime.FromUnixMillis(lastModified));
        check = time.Year >= 1980;
        if(!check) {
          result = 0;
        }
        else {
          result = ((time.Year - 1980) & 127) << 25 | time.Month << 21 | time.Day << 16 |
            time.Hour << 11 | time.Minute << 5 | time.Second >> 1;
        }
      }
      return result;
    }

    public void SetLastModified(long value)
    {
      // Clearing dosTime lets the new value win in GetDosTime and GetLastModified.
      this.dosTime = 0;
      lastModified = value;
    }

    public void SetDosTime(int value)
    {
      this.dosTime = value;
    }

    public long GetLastModified()
    {
      long result;
      bool check = this.dosTime == 0;
      if(!check) {
        result = this.DosTimeToTicks(this.dosTime);
      }
      else {
        result = lastModified;
      }
      return result;
    }

    /// <summary>
    /// Unpacks the bit layout GetDosTime builds; for example low five bits of 22 give 44 seconds,
    /// and bits 25-31 equal to 10 give year 1980 + 10. Fields that form no valid date, such as
    /// month 0, make the DateTime constructor throw, and lastModified is returned instead.
    /// </summary>
    public long DosTimeToTicks(int value)
    {
      int second = 2 * (value & 31);
      int minute = ((value >> 5) & 63);
      int hour = ((value >> 11) & 31);
      int day = ((value >> 16) & 31);
      int month = ((value >> 21) & 15);
      int year = ((value >> 25) & 127) + 1980;
      try {
        System.DateTime time = new System.DateTime(year, month, day, hour, minute, second);
        return UnixTime.ToUnixMillis(time.Ticks);
      }
      catch {
        return lastModified;
      }
    }
  }

  /// <summary>
  /// Every public constructor parses the central directory before returning, so Entries and
  /// EntryCount are filled afterwards or the constructor has thrown.
  /// </summary>
  internal class ZipArchive2
  {
    internal ArchiveStream Reader;
    internal ZipEntry[] Entries;
    private ArchiveHandler handler;
    private byte[] copyBuffer;
    public virtual void SetPassword(byte[] password)
    {
      Password = password;
    }

    /// <summary>
    /// Set when the file exceeds MaxZip32Size or any directory field is saturated; once set it
    /// stays set, sends later entries' extra data through ApplyZip64ExtraData and makes
    /// RewriteArchive emit Zip64 records.
    /// </summary>
    protected internal bool NeedsZip64;
    /// <summary>
    /// Lets LocateZip64Directory skip its disk-total and version tests.
    /// </summary>
    private bool relaxedChecks;
    internal KeyMaterial AesData;
    internal long CentralDirectoryOffset;
    internal string TextEncoding;
    internal string Comment;
    internal string FilePath;
    protected internal byte[] Password;
    public int EntryCount;
    /// <summary>
    /// Scratch buffer: FindExtraField with remove writes the trimmed extra data here, and its
    /// callers read it back.
    /// </summary>
    internal byte[] ZipExtraData;
    /// <summary>
    /// Modification time recorded by Suspend; Resume resets it to 0.
    /// </summary>
    private long suspendedTimestamp;
    private bool isSuspended;
    /// <summary>
    /// Sets defaults only; Reader and Entries stay null until a public constructor assigns them.
    /// </summary>
    public ZipArchive2(ArchiveHandler handler) {
      Password = new byte[0];
      this.NeedsZip64 = false;
      this.relaxedChecks = false;
      this.AesData = null;
      this.CentralDirectoryOffset = 0L;
      TextEncoding = "";
      this.Comment = "";
      this.FilePath = "";
      EntryCount = -1;
      this.handler = handler;
      this.ZipExtraData = null;
      copyBuffer = null;
    }

    public ZipArchive2(string path, string encoding, ArchiveHandler handler, bool relaxedChecks) : this(handler)
    {
      this.relaxedChecks = relaxedChecks;
      TextEncoding = encoding;
      this.FilePath = path;
      FileHandle file = new FileHandle(path);
      // Files larger than 4294967295 bytes need Zip64 regardless of what the directory says.
      bool large = file.Length() > ZipArchive2.MaxZip32Size;
      if(large) {
        NeedsZip64 = true;
      }
      suspendedTimestamp = 0L;
      isSuspended = false;
      Reader = new ArchiveStream(file, "r");
      try {
        this.ReadCentralDirectory();
      }
      catch (System.Exception ex) {
        Reader.wz();
        throw ex;
      }
    }

    public ZipArchive2(byte[] data, string encoding, ArchiveHandler handler, bool relaxedChecks) : this(handler)
    {
      this.relaxedChecks = relaxedChecks;
      TextEncoding = encoding;
      this.FilePath = "";
      Reader = new ArchiveStream(data);
      suspendedTimestamp = 0L;
      isSuspended = false;
      this.ReadCentralDirectory();
    }

    public ZipArchive2(StreamWrapper2 stream, string encoding, ArchiveHandler handler, bool relaxedChecks) : this(handler)
    {
      this.relaxedChecks = relaxedChecks;
      TextEncoding = encoding;
      this.FilePath = "";
      Reader = new ArchiveStream(stream);
      suspendedTimestamp = 0L;
      isSuspended = false;
      this.ReadCentralDirectory();
    }

    /// <summary>
    /// Builds the value from the highest byte down, shifting left 8 per step, so bytes 0x34, 0x12
    /// with count 2 give 0x1234. With count 8 and all bytes 0xFF every bit is set, giving -1.
    /// </summary>
    private static long ReadLittleEndian(byte[] data, int offset, int count)
    {
      bool inRange = offset <= data.Length - (count - 1);
      if(inRange != true) {
        throw new System.IO.IOException("Internal out of bounds error in ParseLeShort.");
      }
      long result = 0L;
      int i = count - 1;
      while((i >= 0)) {
        result = result << 8 | data[offset + i] & 255;
        i--;
      }
      return result;
    }

    public static int ReadUInt16LE(byte[] data, int offset)
    {
      int result = (int)ZipArchive2.ReadLittleEndian(data, offset, 2);
      return result;
    }

    public static long ReadUInt64LE(byte[] data, int offset)
    {
      long result = ZipArchive2.ReadLittleEndian(data, offset, 8);
      return result;
    }

    internal int ReadByte()
    {
      int result = Reader.IU() & 255;
      return result;
    }

    internal int ReadInt16()
    {
      // C# evaluates operands left to right, so the first byte read becomes the low byte; swapping
      // the operands would reverse the byte order.
      int result = this.ReadByte() | this.ReadByte() << 8;
      return result;
    }

    internal int ReadInt32()
    {
      // The second half is shifted into bit 31, so values of 0x80000000 and above come back
      // negative; callers mask with 4294967295L to get the unsigned value.
      int result = this.ReadInt16() | this.ReadInt16() << 16;
      return result;
    }

    internal long ReadInt64()
    {
      // Each half is masked before combining so a negative low half cannot fill the upper 32 bits
      // with ones.
      long result = (long)this.ReadInt32() & 4294967295L | ((long)this.ReadInt32() &
        4294967295L) << 32;
      return result;
    }

    internal string ReadString(int length)
    {
      byte[] bytes = new byte[length];
      Reader.L(bytes, 0, bytes.Length);
      string result;
      // An empty TextEncoding selects default decoding; otherwise it names the charset.
      bool useDefault = TextEncoding.Equals("");
      if(useDefault == true) {
        result = EncodingHelpers.DecodeDefault(bytes);
      }
      else {
        result = EncodingHelpers.DecodeWithCharset(bytes, TextEncoding);
      }
      return result;
    }

    /// <summary>
    /// Called with the end record's start when its count or offset is saturated. The first pass
    /// cancels the +1, so the backward scan for the locator signature starts 20 bytes below that
    /// record and stays within 65557 bytes of Reader.wS(). The locator must then name disk 0, gives
    /// the 8-byte position of the Zip64 end record, and unless relaxedChecks must report a disk
    /// total of 1.
    /// </summary>
    internal void LocateZip64Directory(long endRecordPosition)
    {
      long position = endRecordPosition - 20L + 1L;
      bool check;
      do {
        position--;
        check = position >= 0L && Reader.wS() - position <= 65557L;
        if(!check) {
          throw new ProcessingException(101, "The central directory was not found.");
        }
        Reader.wI(position);
        check = this.ReadInt32() != 117853008;
      }
      while(check == true);
      check = this.ReadInt32() != 0;
      if(check == true) {
        throw new ProcessingException(101, "Archives spanning multiple disks are not supported.");
      }
      long zip64EndOffset = this.ReadInt64();
      check = !this.relaxedChecks && this.ReadInt32() != 1;
      if(check == true) {
        throw new ProcessingException(101, "Archives spanning multiple disks are not supported.");
      }
      Reader.wI(zip64EndOffset);
      int signature = this.ReadInt32();
      check = signature != 101075792;
      if(check == true) {
        throw new ProcessingException(101, "The Zip64 central directory was not found.");
      }
      // Skips the record size and the version-made-by field.
      this.ReadInt64();
      this.ReadInt16();
      int versionNeeded = this.ReadInt16();
      check = !this.relaxedChecks && versionNeeded > 45;
      if(check == true) {
        throw new ProcessingException(101, "The archive was created using an unsupported version of Zip.");
      }
      // The two 4-byte disk fields are read as one 8-byte value, so both must be 0.
      long diskNumbers = this.ReadInt64();
      check = diskNumbers != 0L;
      if(check == true) {
        throw new ProcessingException(101, "Archives spanning multiple disks are not supported.");
      }
      this.ReadInt64();
      long totalEntries = this.ReadInt64();
      // Each central header takes at least 46 bytes, so a count above Reader.wS() / 46 cannot fit
      // and is rejected before it sizes the Entries array; 1000 entries need at least 46000.
      check = totalEntries < 0L || totalEntries > Reader.wS() / 46L;
      if(check == true) {
        throw new ProcessingException(101, "Invalid number of entries in the central directory.");
      }
      // The per-disk entry count and the directory size are skipped; only the total count and the
      // directory offset are kept.
      EntryCount = (int)totalEntries;
      this.ReadInt64();
      CentralDirectoryOffset = this.ReadInt64();
    }

    private byte[] TakeZip64ExtraField()
    {
      byte[] result = this.FindExtraField(ZipExtraData, 1, true);
      return result;
    }

    /// <summary>
    /// Extra data is a run of records, each a 2-byte id, a 2-byte size and that many bytes. Records
    /// with other ids are stepped over without bounds checks on their bodies; a match is copied
    /// out. Empty input or no match returns an empty array, never null, while input under 4 bytes,
    /// a record header past the end or a matching body past the end throws.
    /// </summary>
    private byte[] FindExtraField(byte[] extra, int headerId, bool remove)
    {
      int position;
      int id;
      int size;
      byte[] field;
      byte[] result;

      bool check = extra.Length == 0;
      if(check == true) {
        result = new byte[0];
        return result;
      }
      check = extra.Length < 4;
      if(check == true) {
        throw new ProcessingException(101, "Invalid format for extra data.");
      }
      position = 0;
      while((true)) {
        check = position == extra.Length;
        if(check == true) {
          result = new byte[0];
          return result;
        }
        check = extra.Length < (position + 4);
        if(check == true) {
          throw new ProcessingException(101, "Invalid format for extra data.");
        }
        id = ZipArchive2.ReadUInt16LE(extra, position);
        size = ZipArchive2.ReadUInt16LE(extra, position + 2);
        check = id != headerId;
        if(check == true) {
          position += 4 + size;
          continue;
        }
        field = new byte[size];
        check = (position + 4 + size) > extra.Length;
        if(check == true) {
          throw new ProcessingException(101, "Unexpected end to extra data.");
        }
        System.Array.Copy(extra, position + 4, field, 0, field.Length);
        check = remove;
        if(check != true) {
          result = field;
          return result;
        }
        // With remove, ZipExtraData receives the input minus the matched record: 20 bytes with a
        // 4-byte body at position 8 leave 12, bytes 0-7 kept and 16-19 moved to 8-11. Without a
        // match ZipExtraData keeps what the caller stored there.
        ZipExtraData = new byte[extra.Length - (field.Length + 4)];
        System.Array.Copy(extra, 0, ZipExtraData, 0, position);
        System.Array.Copy(extra, position + 4 + field.Length, ZipExtraData, position, ZipExtraData.Length - position);
        result = field;
        return result;
      }
    }

    /// <summary>
    /// Takes the Zip64 record (id 1) out of the entry's extra data via ZipExtraData, then fills
    /// each field whose 32-bit value is 4294967295 from it in the fixed order uncompressed size,
    /// compressed size, local header offset. The cursor advances only for fields present, so with
    /// only the offset saturated it is read at position 0.
    /// </summary>
    private void ApplyZip64ExtraData(ZipEntry entry)
    {
      byte[] extra = entry.GetExtraData();
      ZipExtraData = extra;
      byte[] zip64Data = this.TakeZip64ExtraField();
      extra = ZipExtraData;
      // Stripping the record matters for RewriteArchive, which writes GetExtraData followed by a
      // freshly built Zip64 record.
      entry.SetExtraData(extra);
      bool check = zip64Data.Length > 0;
      if(check == true) {
        entry.SetUsesZip64(true);
      }
      int position = 0;
      check = entry.GetUncompressedSize() == 4294967295L;
      if(check == true) {
        entry.SetUncompressedSize(ZipArchive2.ReadUInt64LE(zip64Data, position));
        position += 8;
      }
      check = entry.GetCompressedSize() == 4294967295L;
      if(check == true) {
        entry.SetCompressedSize(ZipArchive2.ReadUInt64LE(zip64Data, position));
        position += 8;
      }
      check = entry.GetLocalHeaderOffset() == 4294967295L;
      if(check == true) {
        entry.SetLocalHeaderOffset(ZipArchive2.ReadUInt64LE(zip64Data, position));
        position += 8;
      }
    }

    /// <summary>
    /// The local Zip64 record must hold exactly the two sizes, 16 bytes; any other length throws.
    /// The ZipEntry only carries the two values back to ValidateLocalHeader.
    /// </summary>
    private ZipEntry ParseLocalZip64ExtraData(byte[] extra)
    {
      ZipEntry result = new ZipEntry("dummy");
      ZipExtraData = extra;
      byte[] zip64Data = this.TakeZip64ExtraField();
      int position = 0;
      result.SetUncompressedSize(ZipArchive2.ReadUInt64LE(zip64Data, position));
      position += 8;
      result.SetCompressedSize(ZipArchive2.ReadUInt64LE(zip64Data, position));
      position += 8;
      bool check = position != zip64Data.Length;
      if(check == true) {
        throw new ProcessingException(101, string.Concat(new object[] {
                        "Invalid Zip64 Local Extra Data Header. [", position, "]"}));
      }
      return result;
    }

    internal void ReadCentralDirectory()
    {
      // The search starts 22 bytes below Reader.wS(), the size of an end record with no comment,
      // and moves back one byte per pass; 65557 is 22 plus the largest comment length 65535, so a
      // valid record cannot lie further back.
      long position = Reader.wS() - 22L;
      bool check;
      do {
        check = position >= 0L && Reader.wS() - position <= 65557L;
        if(!check) {
          throw new ProcessingException(101, "The central directory was not found.");
        }
        Reader.wI(position--);
        check = this.ReadInt32() != 101010256;
      }
      while(check == true);
      // The signature has just been read, so subtracting its 4 bytes gives the record start; the
      // disk number follows it.
      long endRecordPosition = Reader.wn() - 4L;
      check = this.ReadInt16() != 0;
      if(check == true) {
        throw new ProcessingException(101, "Archives spanning multiple disks are not supported.");
      }
      Reader.wI(endRecordPosition + 10L);
      // Total entries come from offset 10 and the directory offset from 16; 65535 or 4294967295
      // means the real values are in the Zip64 records, which then overwrite EntryCount and
      // CentralDirectoryOffset.
      EntryCount = this.ReadInt16();
      Reader.wI(endRecordPosition + 16L);
      CentralDirectoryOffset = (long)this.ReadInt32() & 4294967295L;
      check = CentralDirectoryOffset != 4294967295L && EntryCount != 65535;
      if(check != true) {
        NeedsZip64 = true;
        this.LocateZip64Directory(endRecordPosition);
      }
      // The comment length is taken explicitly from offset 20 of the end record because
      // LocateZip64Directory may have read elsewhere in the file.
      Reader.wI(endRecordPosition + 20L);
      int commentLength = this.ReadInt16();
      check = commentLength > 0;
      if(check == true) {
        Comment = this.ReadString(commentLength);
      }
      Reader.wI(CentralDirectoryOffset);
      Entries = new ZipEntry[EntryCount];
      int index = 0;
      while((index < EntryCount)) {
        // Fixed fields follow at known offsets: version needed at 6, then flags at 8 followed in
        // order by method, time, CRC, both sizes, the three lengths, two skipped 16-bit fields and
        // the external attributes, with the local header offset at 42. Name, extra data and
        // comment are read in that sequence afterwards, so the next header starts just past this
        // entry's comment.
        long headerPosition = Reader.wn();
        check = this.ReadInt32() != 33639248;
        if(check == true) {
          throw new ProcessingException(101, "Wrong central directory signature.");
        }
        Reader.wI(headerPosition + 6L);
        int versionNeeded = this.ReadInt16();
        Reader.wI(headerPosition + 8L);
        int flags = this.ReadInt16();
        bool encrypted = (flags & 1) == 1;
        int method = this.ReadInt16();
        int dosTime = this.ReadInt32();
        int crc = this.ReadInt32();
        long compressedSize = (long)this.ReadInt32() & 4294967295L;
        long uncompressedSize = (long)this.ReadInt32() & 4294967295L;
        int nameLength = this.ReadInt16();
        int extraLength = this.ReadInt16();
        int entryCommentLength = this.ReadInt16();
        this.ReadInt16();
        this.ReadInt16();
        int externalAttributes = this.ReadInt32();
        Reader.wI(headerPosition + 42L);
        long localHeaderOffset = (long)this.ReadInt32() & 4294967295L;
        check = localHeaderOffset != 4294967295L && compressedSize != 4294967295L && uncompressedSize != 4294967295L;
        if(check != true) {
          NeedsZip64 = true;
        }
        string name = this.ReadString(nameLength);
        ZipEntry entry = new ZipEntry(name);
        // Method 99 is a marker rather than a method; the real method comes later from
        // ParseAesExtraData.
        check = method != 99;
        if(check == true) {
          entry.SetCompressionMethod(method);
        }
        else {
          entry.SetStrongEncryption(true);
        }
        entry.SetCrc32(crc & 4294967295L);
        entry.SetUncompressedSize(uncompressedSize);
        entry.SetCompressedSize(compressedSize);
        entry.SetDosTime(dosTime);
        entry.SetIsEncrypted(encrypted);
        entry.SetGeneralPurposeFlags(flags);
        entry.SetVersionMadeBy(versionNeeded);
        entry.SetExternalAttributes(externalAttributes);
        entry.SetEntryIndex(index);
        entry.SetLocalHeaderOffset(localHeaderOffset);
        check = extraLength > 0;
        if(check == true) {
          byte[] extra = new byte[extraLength];
          Reader.L(extra, 0, extraLength);
          entry.SetExtraData(extra);
          // NeedsZip64 is archive-wide, so once the end record or any earlier entry saturated a
          // field, every later entry with extra data goes through ApplyZip64ExtraData.
          check = NeedsZip64 == true;
          if(check == true) {
            this.ApplyZip64ExtraData(entry);
          }
          // The general-purpose bit with value 64 triggers a search for extra field 23, parsed
          // only if found and nonempty.
          bool strongEncryption = (flags & 64) != 0;
          check = strongEncryption == true;
          if(check == true) {
            byte[] encryptionHeader = this.FindExtraField(extra, 23, false);
            check = encryptionHeader != null && encryptionHeader.Length > 0;
            if(check == true) {
              entry.ParseEncryptionFlags(encryptionHeader);
            }
          }
          // A method-99 entry with extra data must carry field 39169, or ParseAesExtraData gets an
          // empty array and throws; with no extra data this block is never reached. One
          // KeyMaterial is created on first need and shared by all such entries.
          check = entry.HasStrongEncryption() == true;
          if(check == true) {
            byte[] aesHeader = this.FindExtraField(extra, 39169, false);
            entry.ParseAesExtraData(aesHeader);
            check = AesData == null;
            if(check == true) {
              AesData = new KeyMaterial();
            }
          }
        }
        check = entryCommentLength > 0;
        if(check == true) {
          entry.SetComment(this.ReadString(entryCommentLength));
        }
        Entries[index] = entry;
        index++;
      }
    }

    public ZipEntry GetEntry(int index)
    {
      ZipEntry result = Entries[index];
      return result;
    }

    /// <summary>
    /// The recoverable flag goes into a one-element array handed to handler.e, and whatever that
    /// element holds afterwards decides: false rethrows the error, true returns so the caller
    /// continues with its next check.
    /// </summary>
    protected internal void HandleError(bool recoverable, ProcessingException error, int index)
    {
      bool[] proceed = new bool[]{recoverable};
      handler.e(error.GetMessage(), 0, index, this.FilePath, proceed);
      bool ok = proceed[0];
      if(ok != true) {
        throw error;
      }
    }

    /// <summary>
    /// Compares the local header at the entry's offset with the central data and returns where the
    /// entry's data begins. Only the time check is passed as recoverable, and a local time of 0 is
    /// accepted.
    /// </summary>
    private long ValidateLocalHeader(ZipEntry entry, int index)
    {
      long headerOffset = entry.GetLocalHeaderOffset();
      Reader.wI(headerOffset);
      int signature = this.ReadInt32();
      bool check;
      check = signature != 67324752;
      if(check == true) {
        this.HandleError(false, new ProcessingException(101, "Wrong local header signature"), index);
      }
      Reader.wI(headerOffset + 6L);
      int flags = this.ReadInt16();
      check = entry.IsEncrypted() == ((flags & 1) == 1);
      if(check != true) {
        this.HandleError(false, new ProcessingException(101, "Encryption bit mismatch"), index);
      }
      check = entry.GetCompressionMethodForHeader() == this.ReadInt16();
      if(check != true) {
        this.HandleError(false, new ProcessingException(101, "Compression method mismatch"), index);
      }
      long dosTime = this.ReadInt32();
      check = dosTime == 0L || entry.GetDosTime() == dosTime;
      if(check != true) {
        this.HandleError(true, new ProcessingException(101, "Dos time mismatch"), index);
      }
      Reader.wI(headerOffset + 26L);
      int nameLength = this.ReadInt16();
      int extraLength = this.ReadInt16();
      // Data follows the 30-byte fixed header, the name and the extra field; a header at 1000 with
      // an 8-byte name and no extra data gives 1038.
      long dataOffset = headerOffset + 30L + nameLength + extraLength;
      long uncompressedSize = 0L;
      long compressedSize = 0L;
      // With flag bit 8 set the CRC and sizes follow the data instead, so they cannot be compared
      // and validation stops here.
      check = (flags & 8) == 8;
      if(check == true) {
        return dataOffset;
      }
      Reader.wI(headerOffset + 14L);
      check = entry.GetCrc32() == ((long)this.ReadInt32() & 4294967295L);
      if(check != true) {
        this.HandleError(false, new ProcessingException(101, "CRC mismatch"), index);
      }
      long localCompressed = (long)this.ReadInt32() & 4294967295L;
      long localUncompressed = (long)this.ReadInt32() & 4294967295L;
      check = localCompressed != 4294967295L;
      if(check == true) {
        compressedSize = localCompressed;
      }
      check = localUncompressed != 4294967295L;
      if(check == true) {
        uncompressedSize = localUncompressed;
      }
      // If either local size is saturated, both are taken from the local Zip64 record, which must
      // then hold both.
      check = localCompressed != 4294967295L && localUncompressed != 4294967295L;
      if(check != true) {
        Reader.wI(headerOffset + 30L + nameLength);
        byte[] extra = new byte[extraLength];
        int i = 0;
        while((i < extraLength)) {
          extra[i] = Reader.IU();
          i++;
        }
        ZipEntry zip64 = this.ParseLocalZip64ExtraData(extra);
        compressedSize = zip64.GetCompressedSize();
        uncompressedSize = zip64.GetUncompressedSize();
      }
      check = uncompressedSize == entry.GetUncompressedSize();
      if(check != true) {
        this.HandleError(false, new ProcessingException(101, "Decompressed size mismatch in local header"), index);
      }
      check = compressedSize == entry.GetCompressedSize();
      if(check != true) {
        this.HandleError(false, new ProcessingException(101, "Ccompressed size mismatch in local header"), index);
      }
      return dataOffset;
    }

    /// <summary>
    /// Writes the lowest byteCount bytes, least significant first; -1 with 4 bytes writes four 0xFF
    /// bytes, the saturated marker.
    /// </summary>
    private void WriteLittleEndian(FileWriteStream output, long value, int byteCount)
    {
      int i = 0;
      while((i < byteCount)) {
        output.WriteValue((int)((byte)(value >> 8 * i)));
        i++;
      }
    }

    /// <summary>
    /// Copies through a 2000-byte buffer allocated on first use and reused. A negative count means
    /// copy to the end: the chunk stays 2000 and the loop ends only when a read returns fewer bytes
    /// than asked, which also ends a finite copy early. With a progress object the copy returns as
    /// soon as progress.GetGuiAvailable() is true, and otherwise calls WaitWithMessagePump(0)
    /// before each chunk.
    /// </summary>
    private void CopyBytes(ArchiveStream source, FileWriteStream output, long count, ZipArchive progress)
    {
      bool check = copyBuffer == null;
      if(check == true) {
        copyBuffer = new byte[2000];
      }
      long remaining = count;
      int read = 0;
      while((remaining != 0L)) {
        check = progress != null;
        if(check == true) {
          check = progress.GetGuiAvailable() == true;
          if(check == true) {
            return;
          }
          progress.WaitWithMessagePump(0);
        }
        int chunk = remaining > 2000L || remaining <= -1L ? 2000 : (int)remaining;
        read = source.L(copyBuffer, 0, chunk);
        output.WriteBlock(copyBuffer, 0, read);
        remaining = read == chunk ? remaining - chunk : 0L;
      }
    }

    /// <summary>
    /// Rebuilds a file-backed archive in a temporary file without the entries flagged in deleted,
    /// one flag per entry. The first pass copies or skips each local record, the second rewrites
    /// central headers with new offsets, and the last copies the Zip64 and end records with counts,
    /// sizes and offsets patched. The source is read strictly in sequence, so the passes must run
    /// in this order.
    /// </summary>
    public void RewriteArchive(bool[] deleted, ZipArchive progress)
    {
      bool check = Reader.wc() != true;
      FileWriteStream output;
      FileHandle tempFile;
      if(check == true) {
        throw new System.IO.IOException("Delete is not currently supported for in-memory archives.");
      }
      tempFile = FileHandle.CreateTemp("ipwz", "tmp");
      output = new FileWriteStream(tempFile);
      Reader.wI(0L);
      long[] newOffsets = new long[Entries.Length];
      long writtenBytes = 0L;
      int keptCount = 0;
      int i = 0;
      while((i < Entries.Length)) {
        long entryLength;
        // A record spans from its local header offset to the next entry's, the last ending at the
        // central directory; this relies on Entries being in file order with the first record at
        // offset 0, where copying begins.
        check = i == Entries.Length - 1;
        if(check == true) {
          entryLength = CentralDirectoryOffset - Entries[i].GetLocalHeaderOffset();
        }
        else {
          entryLength = Entries[i + 1].GetLocalHeaderOffset() - Entries[i].GetLocalHeaderOffset();
        }
        check = deleted[i] != true;
        if(check == true) {
          keptCount++;
          this.CopyBytes(Reader, output, entryLength, progress);
          // An early return from CopyBytes is detected here; the partial temporary file is deleted
          // and the archive is left as it was.
          check = progress.GetGuiAvailable() == true;
          if(check == true) {
            output.CloseStream();
            tempFile.Delete();
            return;
          }
          // newOffsets records where each kept record lands; writtenBytes ends as the new central
          // directory offset.
          newOffsets[i] = writtenBytes;
          writtenBytes += entryLength;
        }
        else {
          long toSkip = entryLength;
          // Skips are passed to Reader.ww in steps of at most 1000000000 so each count fits its
          // int parameter.
          long maxSkip = 1000000000;
          while((toSkip > maxSkip))
          {
            Reader.ww((int)maxSkip);
            toSkip -= maxSkip;
          }
          Reader.ww((int)toSkip);
        }
        i++;
      }
      i = 0;
      int centralDirectorySize = 0;
      // The source position is now the old central directory; each header's lengths and stored
      // sizes are read from its 46-byte fixed part before the header is handled from its start.
      while((i < Entries.Length)) {
        long recordPosition = Reader.wn();
        Reader.wI(recordPosition + 28L);
        int nameLength = this.ReadInt16();
        Reader.wI(recordPosition + 32L);
        int commentLength = this.ReadInt16();
        Reader.wI(recordPosition + 30L);
        int extraLength = this.ReadInt16();
        // Stored sizes: 0xFFFFFFFF marks a value kept in the Zip64 field.
        Reader.wI(recordPosition + 20L);
        long storedCompressed = this.ReadInt32() & 0xFFFFFFFFL;
        long storedUncompressed = this.ReadInt32() & 0xFFFFFFFFL;
        Reader.wI(recordPosition);
        check = deleted[i];
        if(check == true) {
          // A deleted entry's header is passed over whole: 46 fixed bytes plus its name, comment
          // and extra data.
          Reader.ww(46);
          Reader.ww(nameLength + commentLength + extraLength);
        }
        else {
          // The new Zip64 record gets 8 bytes per value that is too large or was saturated in the
          // source, plus 4 for its id and size; only the new offset above the limit gives 8 + 4 =
          // 12, written with body size 8.
          int zip64Length = 0;
          check = Entries[i].GetCompressedSize() > Zip64Limits.Zip32MaxValue || storedCompressed == 0xFFFFFFFFL;
          if(check == true) {
            zip64Length += 8;
          }
          check = Entries[i].GetUncompressedSize() > Zip64Limits.Zip32MaxValue || storedUncompressed == 0xFFFFFFFFL;
          if(check == true) {
            zip64Length += 8;
          }
          check = newOffsets[i] > Zip64Limits.Zip32MaxValue;
          if(check == true) {
            zip64Length += 8;
          }
          check = zip64Length > 0;
          if(check == true) {
            zip64Length += 4;
          }
          // Copies the 30 bytes before the extra length, writes the new extra length over the old,
          // copies the 10 bytes of comment length, disk, internal and external attributes, then
          // writes the new offset, saturated when too large, over the old one.
          this.CopyBytes(Reader, output, 30L, null);
          this.WriteLittleEndian(output, zip64Length + Entries[i].GetExtraData().Length, 2);
          Reader.ww(2);
          this.CopyBytes(Reader, output, 10L, null);
          check = newOffsets[i] > Zip64Limits.Zip32MaxValue;
          if(check == true) {
            this.WriteLittleEndian(output, -1L, 4);
          }
          else {
            this.WriteLittleEndian(output, newOffsets[i], 4);
          }
          Reader.ww(4);
          this.CopyBytes(Reader, output, nameLength, null);
          check = zip64Length > 0;
          if(check == true) {
            // Record id 1 and body size, then values in the order ApplyZip64ExtraData reads them:
            // uncompressed, compressed, offset.
            this.WriteLittleEndian(output, 1L, 2);
            this.WriteLittleEndian(output, zip64Length - 4, 2);
            check = Entries[i].GetUncompressedSize() > Zip64Limits.Zip32MaxValue || storedUncompressed == 0xFFFFFFFFL;
            if(check == true) {
              this.WriteLittleEndian(output, Entries[i].GetUncompressedSize(), 8);
            }
            check = Entries[i].GetCompressedSize() > Zip64Limits.Zip32MaxValue || storedCompressed == 0xFFFFFFFFL;
            if(check == true) {
              this.WriteLittleEndian(output, Entries[i].GetCompressedSize(), 8);
            }
            check = newOffsets[i] > Zip64Limits.Zip32MaxValue;
            if(check == true) {
              this.WriteLittleEndian(output, newOffsets[i], 8);
            }
          }
          // The entry's own extra data follows; the old extra bytes are skipped, not copied.
          output.WriteBytes(Entries[i].GetExtraData());
          Reader.ww(extraLength);
          this.CopyBytes(Reader, output, commentLength, null);
          // Header size tally: 46 fixed bytes plus name, comment and both extra parts.
          centralDirectorySize += 46 + nameLength + commentLength + Entries[i].GetExtraData().Length + zip64Length;
        }
        i++;
      }
      // This relies on the Zip64 end record and locator sitting directly after the central
      // directory. The first 24 bytes of the Zip64 end record are copied, its two counts,
      // directory size and offset written anew and the old 32 bytes skipped; from the locator 8
      // bytes are copied, the new Zip64 end record position written and the disk total copied.
      check = NeedsZip64 == true;
      if(check == true) {
        this.CopyBytes(Reader, output, 24L, null);
        this.WriteLittleEndian(output, keptCount, 8);
        this.WriteLittleEndian(output, keptCount, 8);
        this.WriteLittleEndian(output, centralDirectorySize, 8);
        this.WriteLittleEndian(output, writtenBytes, 8);
        Reader.ww(32);
        this.CopyBytes(Reader, output, 8L, null);
        this.WriteLittleEndian(output, writtenBytes + centralDirectorySize, 8);
        Reader.ww(8);
        this.CopyBytes(Reader, output, 4L, null);
      }
      // End record: signature and disk numbers copied, then both entry counts, set to 65535 once
      // the count passes 65534, the directory size, and the offset, saturated when Zip64 is in
      // use. The old 12 bytes are skipped and the rest, including the comment, copied to the end.
      this.CopyBytes(Reader, output, 8L, null);
      int entryCountField = keptCount;
      check = entryCountField > 65534;
      if(check == true) {
        entryCountField = 65535;
      }
      i = 0;
      while((i < 2)) {
        this.WriteLittleEndian(output, entryCountField, 2);
        i++;
      }
      this.WriteLittleEndian(output, centralDirectorySize, 4);
      check = NeedsZip64 == true;
      if(check == true) {
        this.WriteLittleEndian(output, -1L, 4);
      }
      else {
        this.WriteLittleEndian(output, writtenBytes, 4);
      }
      Reader.ww(12);
      this.CopyBytes(Reader, output, -1L, null);
      output.CloseStream();
      Reader.wz();
      // When progress.GetAttributeFilterString() is true the temporary file is copied over the
      // original; otherwise the original is deleted first and the temporary file moved into place.
      // Either way the archive is reopened and its directory re-read, so Entries matches the new
      // layout.
      bool copyInstead = progress.GetAttributeFilterString();
      FileHandle target = new FileHandle(this.FilePath);
      bool ready;
      if(copyInstead != true) {
        ready = target.Delete();
      }
      else {
        ready = true;
      }
      check = ready;
      if(check == true) {
        this.ReplaceFile(tempFile, target, copyInstead);
        Reader = new ArchiveStream(target, "r");
        this.ReadCentralDirectory();
      }
      else {
        throw new System.IO.IOException("Unable to overwrite file " + this.FilePath + ".");
      }
    }

    private void ReplaceFile(FileHandle source, FileHandle target, bool copy)
    {
      bool move = copy != true;
      if(move != true) {
        System.IO.File.Copy(source.PathOrOriginal(), target.PathOrOriginal(), true);
        System.IO.File.Delete(source.PathOrOriginal());
      }
      else {
        source.MoveTo(target);
      }
    }

    /// <summary>
    /// Validates the local header, then stacks streams from the inside out: a SubStream over the
    /// compressed bytes, a decryption layer if the entry is encrypted, and an outer layer chosen by
    /// method that carries the expected CRC. Reading therefore decrypts before it decompresses.
    /// </summary>
    public StreamWrapper2 OpenEntryStream(int index)
    {
      bool check = Entries == null;
      if(check == true) {
        // Entries is null after Close, and after ReloadIfChanged fails to re-read a changed file.
        throw new ProcessingException(199, "Zip file has closed");
      }
      ZipEntry entry = this.GetEntry(index);
      long dataOffset = this.ValidateLocalHeader(entry, index);
      int method = entry.GetCompressionMethod();
      StreamWrapper2 stream = new SubStream(Reader, dataOffset, entry.GetCompressedSize());
      check = entry.IsEncrypted();
      if(check == true) {
        check = Password.Length == 0;
        if(check == true) {
          throw new ProcessingException(105, "A password is required, but was not supplied.");
        }
        // Type 2 (method 99) uses AesDecryptStream with the entry's mode and the shared AesData,
        // type 1 with a known mode uses StrongDecryptStream, and anything else DecryptingStream,
        // which checks the password against CRC and time.
        check = entry.HasStrongEncryption();
        if(check == true) {
          stream = new AesDecryptStream(stream, Password, entry.GetEncryptionMode(), entry.GetCompressedSize(), AesData);
        }
        else {
          check = entry.IsAesEncrypted();
          if(check == true) {
            stream = new StrongDecryptStream(stream, Password, entry.GetCompressedSize());
          }
          else {
            stream = new DecryptingStream(stream, Password, entry.GetCrc32(), (long)entry.GetDosTime());
          }
        }
      }
      // Entries whose AES extra field has version 2 get CRC verification turned off in the layer
      // below.
      bool verifyCrc = entry.UsesAesVersion2() != true;
      // Methods 0, 8, 9, 98 and 12 are supported, all but 0 with a 4096-byte buffer; any other
      // value throws error 199.
      switch(method)
      {
      case 0:
        stream = new StoredEntryStream(stream, (int)(entry.GetCrc32() & 4294967295L), verifyCrc);
        break;
      case 8:
        stream = new DecompressionStream(stream, new Inflater(), 4096, (int)(entry.GetCrc32() & 4294967295L), verifyCrc);
        break;
      case 9:
        stream = new DecompressionStream(stream, new WideWindowInflater(), 4096, (int)(entry.GetCrc32() & 4294967295L), verifyCrc);
        break;
      case 98:
        stream = new DecompressionStream(stream, new PpmdDecoder2(entry.GetCompressedSize()), 4096, (int)(entry.GetCrc32() & 4294967295L), verifyCrc);
        break;
      case 12:
        stream = new Bzip2DecompressStream(stream, new EmbeddedInflater(), 4096, (int)(entry.GetCrc32() & 4294967295L), verifyCrc);
        break;
      default:
        throw new ProcessingException(199, "Unsupported compression method");
      }
      return stream;
    }

    /// <summary>
    /// After Suspend, Reader.wz() has already been called, so it is skipped here; clearing Entries
    /// makes later OpenEntryStream calls throw.
    /// </summary>
    public virtual void Close()
    {
      bool suspended = isSuspended;
      if(suspended != true) {
        Reader.wz();
      }
      Entries = null;
    }

    /// <summary>
    /// Calls Reader.wz() and, for file-backed archives, records the file's modification time so
    /// ReloadIfChanged and HasExternalChanges can tell whether it changed meanwhile.
    /// </summary>
    public void Suspend()
    {
      Reader.wz();
      isSuspended = true;
      bool fileBased = Reader.wc();
      if(!fileBased) {
        return;
      }
      suspendedTimestamp = new FileHandle(this.FilePath).LastModifiedMillis();
    }

    /// <summary>
    /// Only clears the suspended flag and the recorded time; Reader is not reopened. When not
    /// suspended it calls Reader.wz() instead.
    /// </summary>
    public void Resume()
    {
      bool suspended = isSuspended;
      if(suspended == true) {
        isSuspended = false;
      }
      else {
        Reader.wz();
      }
      suspendedTimestamp = 0L;
    }

    /// <summary>
    /// For file-backed archives a new reader is opened on FilePath; if the file's time still equals
    /// the one recorded by Suspend the existing Entries are kept, otherwise they are dropped and
    /// the directory re-read. An IOException during that read calls Reader.wz() and propagates with
    /// Entries left null.
    /// </summary>
    public void ReloadIfChanged()
    {
      FileHandle file;
      bool check = Reader.wc();
      if(!check) {
        return;
      }
      isSuspended = false;
      file = new FileHandle(this.FilePath);
      Reader = new ArchiveStream(file, "r");
      check = suspendedTimestamp == new FileHandle(this.FilePath).LastModifiedMillis();
      if(check == true) {
        return;
      }
      Entries = null;
      try {
        this.ReadCentralDirectory();
      }
      catch (System.IO.IOException ex) {
        Reader.wz();
        throw ex;
      }
    }

    public bool HasExternalChanges()
    {
      bool result;
      bool fileBased = Reader.wc();
      if(!fileBased) {
        result = false;
      }
      else {
        // After Resume the recorded time is 0, so any real file time counts as changed.
        result = suspendedTimestamp != new FileHandle(this.FilePath).LastModifiedMillis();
      }
      return result;
    }

    /// <summary>
    /// Largest value a 32-bit field holds; the path constructor compares the file length with it.
    /// </summary>
    internal static long MaxZip32Size = 4294967295L;
  }

  /// <summary>
  /// The constructor consumes the 12-byte encryption header at once, so the wrapped stream must
  /// start at that header and later reads return plaintext entry data.
  /// </summary>
  internal sealed class DecryptingStream : StreamWrapper2
  {
    internal StreamWrapper2 InnerStream;
    internal CipherKeys Keys;
    internal long ExpectedCheckByte;
    internal long AlternateCheckValue;

    public DecryptingStream(StreamWrapper2 inner, byte[] password, long crc, long dosTime) {
      this.InnerStream = inner;
      Keys = new CipherKeys(password);
      ExpectedCheckByte = crc;
      this.AlternateCheckValue = dosTime;
      this.ReadHeader();
    }

    /// <summary>
    /// Each header byte is XORed with Keys.wc() and the result passed to Keys.wI, keeping the key
    /// state in step. The last byte must also equal the CRC's top byte or the time's second byte,
    /// either accepted; otherwise error 105 rejects the password.
    /// </summary>
    private void ReadHeader()
    {
      int i = 0;
      while((i < 12))
      {
        int value = this.InnerStream.ReadNextByte();

        bool last = i == 11;
        if(last == true) {
          byte decrypted = (byte)(value ^ Keys.wc());
          byte crcByte = (byte)(ExpectedCheckByte >> 24);
          byte timeByte = (byte)(this.AlternateCheckValue >> 8);
          last = decrypted != crcByte && decrypted != timeByte;
          if(last == true) {
            throw new ProcessingException(105, "The password supplied is incorrect.");
          }
        }
        Keys.wI((byte)(value ^ Keys.wc()));
        i++;
      }
    }

    /// <summary>
    /// Each byte's plaintext is fed to Keys.wI before the next byte is handled, so bytes must be
    /// processed strictly in order. End of stream (-1) passes through without touching Keys.
    /// </summary>
    public override int ReadNextByte()
    {
      int value = this.InnerStream.ReadNextByte();
      bool end = value == -1;
      int result;
      if(end == true) {
        result = -1;
      }
      else {
        int plain = (value & 255) ^ Keys.wc();
        Keys.wI((byte)plain);
        result = plain & 255;
      }
      return result;
    }

    /// <summary>
    /// Decrypts in place only the bytes actually read, so short reads keep the key state in step
    /// with the stream.
    /// </summary>
    public override int ReadBytes(byte[] buffer, int offset, int count)
    {
      int read = this.InnerStream.ReadBytes(buffer, offset, count);
      int i = 0;
      while((i < read))
      {
        buffer[offset + i] = (byte)((buffer[offset + i] & 255) ^ Keys.wc());
        Keys.wI(buffer[offset + i]);
        i++;
      }
      int result = read;
      return result;
    }
  }

  /// <summary>
  /// Passes stored data through; when verify is set, every byte returned by ReadBytes also goes to
  /// Checksum.j, and CloseStream compares the result with the expected value.
  /// </summary>
  internal sealed class StoredEntryStream : StreamWrapper2
  {
    internal StreamWrapper2 InnerStream;
    internal Crc32 Checksum;
    internal int ExpectedCrc;

    public StoredEntryStream(StreamWrapper2 inner, int expectedCrc, bool verify) {
      this.InnerStream = inner;
      bool check = verify == true;
      if(check == true) {
        Checksum = new Crc32();
        ExpectedCrc = expectedCrc;
      }
    }

    /// <summary>
    /// Only ReadBytes, SeekRelative and CloseStream work; this method and ReadNextByte throw, so
    /// callers must read in blocks.
    /// </summary>
    public override int GetRemainingLength()
    {
      throw new System.IO.IOException("Method not supported");
    }

    public override int ReadNextByte()
    {
      throw new System.IO.IOException("Method not supported");
    }

    public override long SeekRelative(long distance)
    {
      // Seeking goes straight to the inner stream, so skipped bytes never reach Checksum.
      long result = this.InnerStream.SeekRelative(distance);
      return result;
    }

    public override int ReadBytes(byte[] buffer, int offset, int count)
    {
      int read = this.InnerStream.ReadBytes(buffer, offset, count);
      bool check = Checksum != null;
      if(check == true) {
        Checksum.j(buffer, offset, read);
      }
      int result = read;
      return result;
    }

    public override void CloseStream()
    {
      this.InnerStream.CloseStream();
      bool check = Checksum != null;
      if(check == true) {
        // ExpectedCrc is cast through uint so a CRC with the top bit set, held as a negative int,
        // is compared as its unsigned value; the inner stream is already closed when a mismatch
        // throws error 127.
        check = (long)(uint)ExpectedCrc == Checksum.wM();
        if(check != true) {
          throw new ProcessingException(127, "The CRC checksum is incorrect.");
        }
      }
    }
  }
}
