/*
 * Reads a ZIP archive's central directory from a file, a byte array or a ByteStream into an
 * IZipEntry array, opens per-entry streams that decrypt and decode the entry data, and rewrites
 * the archive on disk to drop or replace entries. Every constructor ends in ReadCentralDirectory,
 * which finds the end record near the tail, follows the Zip64 records when the count or offset
 * fields hold their all-ones markers, and fills Entries. OpenEntryStream and both RemoveEntries
 * overloads depend on the offsets and sizes stored there. Multi-byte values are little-endian
 * throughout: they are read through ReadUInt16/32/64 and written through WriteLittleEndian or
 * WriteShort/WriteInt. A rewrite builds a temp file, swaps it in for ArchivePath, then opens a new
 * reader and reads the directory again. ReleaseStream, RestoreStream and ReloadIfChanged share the
 * released flag and lastWriteTicks, and ReloadIfChanged reparses only when the recorded write time
 * differs.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SyleNia{
      internal class ZipArchive2
      {
        /// <summary>
        /// The path constructor sets IsZip64 before parsing when the archive file is longer than
        /// this value (4294967295).
        /// </summary>
        internal static long Zip64Marker = 4294967295L;
        /// <summary>
        /// Once set, IsZip64 stays set. It can come from the file length, from the end-record
        /// markers or from any entry with a marker field. After that, later central entries that
        /// carry extra data go through ApplyZip64Extra, and RemoveEntries writes the Zip64 end
        /// records.
        /// </summary>
        protected internal bool IsZip64 = false;
        /// <summary>
        /// Created on the first entry whose Hx() holds and then shared by every AesDecryptStream2
        /// that OpenEntryStream builds.
        /// </summary>
        internal AesKeyMaterial Encryption;
        internal ArchiveReader Reader;
        /// <summary>
        /// Indexed in central directory order. Close sets it to null, and OpenEntryStream then
        /// throws error 199.
        /// </summary>
        internal IZipEntry[] Entries;
        /// <summary>
        /// Offset of the first central header, taken from the end record or the Zip64 end record.
        /// RemoveEntries also uses it as the end of the last entry's data.
        /// </summary>
        internal long CentralDirOffset = 0L;
        internal string Charset = "";
        internal string Comment = "";
        internal string ArchivePath = "";
        /// <summary>
        /// Empty until SetPassword is called. OpenEntryStream refuses encrypted entries while its
        /// length is zero.
        /// </summary>
        protected internal byte[] Password = new byte[0];
        /// <summary>
        /// Stays -1 until the end record is read. The Zip64 record overwrites it when the 16-bit
        /// count reads 0xFFFF.
        /// </summary>
        public int EntryCount = -1;
        private IArchiveEntryWriter entryWriter;
        /// <summary>
        /// Scratch buffer for extra-field parsing. FindExtraField with d true replaces it with the
        /// input minus the matched field, and ApplyZip64Extra and ParseLocalZip64Extra load it
        /// before that call.
        /// </summary>
        internal byte[] ExtraData = (byte[]) null;
        /// <summary>
        /// Write time of ArchivePath, recorded by ReleaseStream and set to zero by RestoreStream.
        /// </summary>
        private long lastWriteTicks = 0L;
        /// <summary>
        /// ReleaseStream sets this so that Close skips calling Reader.N a second time.
        /// </summary>
        private bool released = false;
        /// <summary>
        /// Holds IsCritical, which relaxes the disk-count and version checks on the Zip64 end
        /// record. It also holds the 2000-byte copy buffer that CopyBytes allocates on first use.
        /// </summary>
        private ContainerCodec.BlobRecord state;
        public virtual void SetPassword(byte[] a) => this.Password = a;

        /// <summary>
        /// Runs AsnResolverElement.RegisterResolver once, before the first instance is created or
        /// any static member is used.
        /// </summary>
        static ZipArchive2()
        {
          AsnResolverElement.RegisterResolver();
        }

        public ZipArchive2(IArchiveEntryWriter a) => this.entryWriter = a;

        /// <summary>
        /// Parses the archive at path a. c is the charset for names and comments, d receives errors
        /// through ReportError, and e sets IsCritical. If ReadCentralDirectory throws, Reader.N is
        /// called before the exception is rethrown.
        /// </summary>
        public ZipArchive2(string a, string c, IArchiveEntryWriter d, bool e)
          : this(d)
        {
          this.state.IsCritical = e;
          this.Charset = c;
          this.ArchivePath = a;
          FileHandle file = new FileHandle(a);
          if (file.Length > ZipArchive2.Zip64Marker)
            this.IsZip64 = true;
          this.Reader = new ArchiveReader(file, "r");
          try
          {
            this.ReadCentralDirectory();
          }
          catch (Exception ex)
          {
            this.Reader.N();
            throw ex;
          }
        }

        /// <summary>
        /// Same parse as the path constructor, but over a byte array, with ArchivePath left empty.
        /// </summary>
        public ZipArchive2(byte[] a, string c, IArchiveEntryWriter d, bool e)
          : this(d)
        {
          this.state.IsCritical = e;
          this.Charset = c;
          this.ArchivePath = "";
          this.Reader = new ArchiveReader(a);
          this.ReadCentralDirectory();
        }

        public ZipArchive2(ByteStream a, string c, IArchiveEntryWriter d, bool e)
          : this(d)
        {
          this.state.IsCritical = e;
          this.Charset = c;
          this.ArchivePath = "";
          this.Reader = new ArchiveReader(a);
          this.ReadCentralDirectory();
        }

        /// <summary>
        /// Builds a value from d little-endian bytes starting at a[c]. It walks from the last byte
        /// down to the first, shifting the total left 8 bits each step, so bytes 34 12 with d = 2
        /// give 0x1234. With d = 8 and the top bit set, the long comes out negative.
        /// </summary>
        private static long ParseLittleEndian(byte[] a, int c, int d)
        {
          if (c > a.Length - (d - 1))
            throw new System.IO.IOException("Internal out of bounds error in ParseLeShort.");
          long num1 = 0;
          for (int index = d - 1; index >= 0; --index)
            num1 = num1 << 8 | (long) a[c + index] & (long) byte.MaxValue;
          long num2 = num1;
          return num2;
        }

        public static int ReadUInt16At(byte[] a, int c) => (int) ZipArchive2.ParseLittleEndian(a, c, 2);

        /// <summary>
        /// Casts the 4-byte value to int, so values of 0x80000000 and above come back negative.
        /// </summary>
        public static int ReadInt32At(byte[] a, int c) => (int) ZipArchive2.ParseLittleEndian(a, c, 4);

        public static long ReadInt64At(byte[] a, int c) => ZipArchive2.ParseLittleEndian(a, c, 8);

        /// <summary>
        /// Masks the value from Reader.V() to its low 8 bits, giving 0 to 255.
        /// </summary>
        internal int ReadByte() => (int) ((long) this.Reader.V() & (long) byte.MaxValue);

        /// <summary>
        /// Low byte first: the bytes 0x50 0x4B give 0x4B50.
        /// </summary>
        internal int ReadUInt16() => this.ReadByte() | this.ReadByte() << 8;

        /// <summary>
        /// Returns an int, so a field of FF FF FF FF reads as -1. Callers that need the unsigned
        /// value mask it with uint.MaxValue, which turns -1 into 4294967295.
        /// </summary>
        internal int ReadUInt32() => this.ReadUInt16() | this.ReadUInt16() << 16;

        /// <summary>
        /// Both halves are masked before they are combined, so a low half that reads as a negative
        /// int does not spill ones into the high 32 bits.
        /// </summary>
        internal long ReadUInt64() => (long) this.ReadUInt32() & (long) uint.MaxValue | ((long) this.ReadUInt32() & (long) uint.MaxValue) << 32;

        /// <summary>
        /// Reads a bytes through Reader.T and decodes them. The decoder is ByteArrayHelper.xc, or
        /// ByteArrayHelper.Kj with the Charset, as chosen by OidMatcher.E applied to the Charset
        /// and the empty string. EncodeString makes the mirror choice when writing.
        /// </summary>
        internal string ReadString(int a)
        {
          byte[] buffer = new byte[a];
          this.Reader.T(buffer, 0, buffer.Length);
          string str = OidMatcher.E<string, string>(this.Charset, "", 844, 813) ? ByteArrayHelper.xc(buffer) : ByteArrayHelper.Kj(buffer, this.Charset);
          return str;
        }

        /// <summary>
        /// Takes a, the position of the end record. It finds the Zip64 locator, follows it to the
        /// Zip64 end record, and replaces EntryCount and CentralDirOffset with the 64-bit values
        /// stored there.
        /// </summary>
        internal void ReadZip64EndRecord(long a)
        {
          // The loop decrements before use, so the first position tried is a - 20, and each miss
          // steps back one byte.
          long num1 = a - 20L + 1L;
          do
          {
            --num1;
            // The backward scan stops with an exception once num1 goes negative or Reader.y - num1
            // exceeds 65557, the same limit the end-record search uses.
            if (num1 < 0L || this.Reader.y - num1 > 65557L)
              throw new SslChainException(101, "The central directory was not found.");
            this.Reader.A(num1);
          }
          while (this.ReadUInt32() != 117853008);
          // The disk that holds the Zip64 end record must be disk 0.
          if (this.ReadUInt32() != 0)
            throw new SslChainException(101, "Archives spanning multiple disks are not supported.");
          long num2 = this.ReadUInt64();
          // When IsCritical is set, && short-circuits and the total-disk field is never read. The
          // next step moves the reader to num2 anyway, so the skipped read does not shift any
          // later field.
          if (!this.state.IsCritical && this.ReadUInt32() != 1)
            throw new SslChainException(101, "Archives spanning multiple disks are not supported.");
          this.Reader.A(num2);
          int num3 = this.ReadUInt32();
          if (num3 != 101075792)
            throw new SslChainException(101, "The Zip64 central directory was not found.");
          // Skips the 8-byte record size and the 2-byte version-made-by. The version-needed value
          // that follows is rejected above 45 unless IsCritical is set.
          this.ReadUInt64();
          this.ReadUInt16();
          int num4 = this.ReadUInt16();
          if (!this.state.IsCritical && num4 > 45)
            throw new SslChainException(101, "The archive was created using an unsupported version of Zip.");
          // Reads the two 4-byte disk numbers as one 8-byte value, so a nonzero value in either
          // one fails.
          if (this.ReadUInt64() != 0L)
            throw new SslChainException(101, "Archives spanning multiple disks are not supported.");
          long num5 = this.ReadUInt64();
          long num6 = this.ReadUInt64();
          // The total entry count must fit in an int and cannot exceed Reader.y / 46, since each
          // central header takes at least 46 bytes. For example, a count of 10 needs a Reader.y of
          // at least 460.
          if (num6 < 0L || num6 > (long) int.MaxValue || num6 > this.Reader.y / 46L)
            throw new SslChainException(101, "Invalid number of entries in the Zip64 central directory.");
          this.EntryCount = (int) num6;
          // Skips the central directory size, since only the offset is kept.
          this.ReadUInt64();
          this.CentralDirOffset = this.ReadUInt64();
        }

        /// <summary>
        /// Pulls the field with id 1 out of ExtraData and leaves the remaining records in
        /// ExtraData.
        /// </summary>
        private byte[] TakeZip64Extra()
        {
          byte[] buffer = this.FindExtraField(this.ExtraData, 1, true);
          return buffer;
        }

        /// <summary>
        /// Walks extra-data records, each a 2-byte id and a 2-byte size followed by that many
        /// bytes. It returns the payload of the first record whose id equals c, or an empty array
        /// when a is empty or nothing matches. With d true, the matched record is also cut out and
        /// the remainder stored in ExtraData. Example: a 31-byte block whose first record is id 1
        /// with 16 bytes returns those 16 bytes and leaves 11 bytes in ExtraData.
        /// </summary>
        private byte[] FindExtraField(byte[] a, int c, bool d)
        {
          if (a.Length == 0)
            return new byte[0];
          if (a.Length < 4)
            throw new SslChainException(101, "Invalid format for extra data.");
          // The loop ends cleanly only when index lands exactly on a.Length. A size that runs past
          // the end fails the index + 4 check on the next pass and throws.
          for (int index = 0; index != a.Length;)
          {
            if (a.Length < index + 4)
              throw new SslChainException(101, "Invalid format for extra data.");
            int num1 = ZipArchive2.ReadUInt16At(a, index);
            int num2 = ZipArchive2.ReadUInt16At(a, index + 2);
            if (num1 != c)
            {
              index += 4 + num2;
            }
            else
            {
              byte[] destinationArray = new byte[num2];
              if (index + 4 + num2 > a.Length)
                throw new SslChainException(101, "Unexpected end to extra data.");
              Array.Copy((Array) a, index + 4, (Array) destinationArray, 0, destinationArray.Length);
              if (!d)
                return destinationArray;
              // Copies the bytes before index and the bytes after the matched record into the
              // shorter array. ExtraData is the only place this removal is stored.
              this.ExtraData = new byte[a.Length - (destinationArray.Length + 4)];
              Array.Copy((Array) a, 0, (Array) this.ExtraData, 0, index);
              Array.Copy((Array) a, index + 4 + destinationArray.Length, (Array) this.ExtraData, index, this.ExtraData.Length - index);
              return destinationArray;
            }
          }
          return new byte[0];
        }

        /// <summary>
        /// Loads ExtraData from the entry's HG, strips the id-1 field, hands the rest back through
        /// UP, and calls g(true) when a Zip64 field was present. The 8-byte values are then read in
        /// the fixed order HH/F, HQ/Z, HD/UV, and only for the getters that read 0xFFFFFFFF. So an
        /// entry where only HD is marked takes bytes 0-7 for UV.
        /// </summary>
        private void ApplyZip64Extra(IZipEntry a)
        {
          this.ExtraData = (byte[]) a.HG();
          byte[] destinationArray = this.TakeZip64Extra();
          a.UP(this.ExtraData);
          if (destinationArray.Length > 0)
            a.g(true);
          int startIndex = 0;
          if (a.HH() == (long) uint.MaxValue)
          {
            a.F(ZipArchive2.ReadInt64At(destinationArray, startIndex));
            startIndex += 8;
          }
          if (a.HQ() == (long) uint.MaxValue)
          {
            a.Z(ZipArchive2.ReadInt64At(destinationArray, startIndex));
            startIndex += 8;
          }
          if (a.HD() == (long) uint.MaxValue)
          {
            a.UV(ZipArchive2.ReadInt64At(destinationArray, startIndex));
            startIndex += 8;
          }
          // Every byte of the Zip64 field must be used. A 24-byte field with only one marked
          // getter leaves startIndex at 8 and throws with that count.
          if (startIndex != destinationArray.Length)
            throw new SslChainException(101, "Invalid Zip64 Extra Data Header. [" + (object) startIndex + "]");
        }

        /// <summary>
        /// Reads the local header's Zip64 field into a throwaway entry. It always takes two 8-byte
        /// values, F then Z, and requires the field to be exactly 16 bytes. GetDataOffset reads the
        /// values back through HQ and HH.
        /// </summary>
        private IZipEntry ParseLocalZip64Extra(byte[] a)
        {
          IZipEntry entry = new IZipEntry("dummy");
          this.ExtraData = a;
          byte[] destinationArray = this.TakeZip64Extra();
          int startIndex = 0;
          entry.F(ZipArchive2.ReadInt64At(destinationArray, startIndex));
          int num = startIndex + 8;
          entry.Z(ZipArchive2.ReadInt64At(destinationArray, num));
          int startIndex1 = num + 8;
          if (startIndex1 != destinationArray.Length)
            throw new SslChainException(101, "Invalid Zip64 Local Extra Data Header. [" + (object) startIndex1 + "]");
          return entry;
        }

        /// <summary>
        /// Locates the end record and reads the entry count, directory offset and comment from it.
        /// It then walks EntryCount central headers starting at CentralDirOffset, building one
        /// IZipEntry per header. Every constructor calls it, and it is called again after a rewrite
        /// or a reload.
        /// </summary>
        internal void ReadCentralDirectory()
        {
          // The search starts 22 bytes before Reader.y and moves back one byte per try. The 65557
          // limit is 22 plus 65535, the largest 16-bit comment length.
          long num1 = this.Reader.y - 22L;
          do
          {
            if (num1 < 0L || this.Reader.y - num1 > 65557L)
              throw new SslChainException(101, "The central directory was not found.");
            this.Reader.A(num1--);
          }
          while (this.ReadUInt32() != 101010256);
          // num2 is Reader.Q() less the 4 signature bytes just read. Later fields are read at
          // offsets from it: +4 disk, +10 total entries, +16 directory offset, +20 comment length.
          long num2 = this.Reader.Q() - 4L;
          if (this.ReadUInt16() != 0)
            throw new SslChainException(101, "Archives spanning multiple disks are not supported.");
          this.Reader.A(num2 + 10L);
          this.EntryCount = this.ReadUInt16();
          this.Reader.A(num2 + 16L);
          this.CentralDirOffset = this.ReadUInt32() & (long) uint.MaxValue;
          // Either marker switches the archive to Zip64, and ReadZip64EndRecord overwrites both
          // values. The comment is still read from the classic end record afterwards, at num2 +
          // 20.
          if (this.CentralDirOffset == (long) uint.MaxValue || this.EntryCount == ushort.MaxValue)
          {
            this.IsZip64 = true;
            this.ReadZip64EndRecord(num2);
          }
          this.Reader.A(num2 + 20L);
          int count = this.ReadUInt16();
          if (count > 0)
            this.Comment = this.ReadString(count);
          this.Reader.A(this.CentralDirOffset);
          this.Entries = new IZipEntry[this.EntryCount];
          // The reads rely on the reader moving forward. After the offset field at +42 come the
          // name, the extra data and the comment, in that order, and the next header starts right
          // after the comment.
          for (int index1 = 0; index1 < this.EntryCount; ++index1)
          {
            long num3 = this.Reader.Q();
            if (this.ReadUInt32() != 33639248)
              throw new SslChainException(101, "Wrong central directory signature.");
            // Field positions from the header start num3: +6 version needed, +8 flags, +10 method,
            // +12 time and date, +16 CRC, +20 compressed size, +24 uncompressed size, +28/+30/+32
            // name, extra and comment lengths, +38 external attributes, +42 local header offset.
            this.Reader.A(num3 + 6L);
            int num4 = this.ReadUInt16();
            this.Reader.A(num3 + 8L);
            int num5 = this.ReadUInt16();
            // Bit 0 of the general flags marks an encrypted entry.
            bool flag = (num5 & 1) == 1;
            int num6 = this.ReadUInt16();
            int num7 = this.ReadUInt32();
            int num8 = this.ReadUInt32();
            long num9 = (long) this.ReadUInt32() & (long) uint.MaxValue;
            long num10 = (long) this.ReadUInt32() & (long) uint.MaxValue;
            int num11 = this.ReadUInt16();
            int count1 = this.ReadUInt16();
            int index2 = this.ReadUInt16();
            this.ReadUInt16();
            this.ReadUInt16();
            int num12 = this.ReadUInt32();
            this.Reader.A(num3 + 42L);
            long num13 = (long) this.ReadUInt32() & (long) uint.MaxValue;
            // Any marker in this entry sets IsZip64 for the rest of the parse. From then on, the
            // Zip64 extra field is expected in this entry and in later entries that carry extra
            // data.
            if (num13 == (long) uint.MaxValue || num9 == (long) uint.MaxValue || num10 == (long) uint.MaxValue)
              this.IsZip64 = true;
            string str = this.ReadString(num11);
            IZipEntry ud = new IZipEntry(str);
            // Method 99 is not passed to P. The entry is marked with UU(true) instead.
            if (num6 != 99)
            {
              ud.P(num6);
            }
            else
            {
              ud.UU(true);
            }
            ud.m((long) num8 & (long) uint.MaxValue);
            ud.F(num10);
            ud.Z(num9);
            ud.Ub(num7);
            ud.UH(flag);
            ud.Un(num5);
            ud.Uc(num4);
            ud.Um(num12);
            ud.Ud(index1);
            ud.UV(num13);
            // The extra data goes to UP raw, then is replaced by the copy without the Zip64 field
            // when IsZip64 is set. An entry with no extra data skips all of this and keeps its
            // 32-bit values.
            if (count1 > 0)
            {
              byte[] buffer = new byte[count1];
              this.Reader.T(buffer, 0, count1);
              ud.UP(buffer);
              if (this.IsZip64)
                this.ApplyZip64Extra(ud);
              // When flag bit 6 (value 64) is set, the payload of field 23 goes to Uk if it is
              // non-empty.
              if ((num5 & 64) != 0)
              {
                byte[] extra = this.FindExtraField(buffer, 23, false);
                if (extra != null && extra.Length > 0)
                  ud.Uk(extra);
              }
              // Entries where Hx() holds get field 39169 from the raw buffer, not the stripped
              // copy. The first such entry creates the shared Encryption object.
              if (ud.Hx())
              {
                byte[] a = this.FindExtraField(buffer, 39169, false);
                ud.UF(a);
                if (this.Encryption == null)
                  this.Encryption = new AesKeyMaterial();
              }
            }
            // The entry comment is read last because it follows the extra data.
            if (index2 > 0)
              ud.UT(this.ReadString(index2));
            this.Entries[index1] = ud;
          }
        }

        /// <summary>
        /// Only the array's own range check applies. a is the index in central directory order.
        /// </summary>
        public IZipEntry GetEntry(int a)
        {
          IZipEntry ud = this.Entries[a];
          return ud;
        }

        /// <summary>
        /// The flag goes to entryWriter.U in a one-element array so that U can change it, with a as
        /// the starting value. The exception is thrown only when the element is false after U
        /// returns. GetDataOffset passes true only for the DOS time mismatch and false for every
        /// other check.
        /// </summary>
        protected internal void ReportError(bool a, SslChainException c, int d)
        {
          bool[] flagArray = new bool[1]{ a };
          this.entryWriter.U(c.GetDetail(), 0, d, this.ArchivePath, flagArray);
          if (!flagArray[0])
            throw c;
        }

        /// <summary>
        /// Reads the local header at HD, checks it against the central entry, and returns where the
        /// entry's data starts. That position is the header offset plus 30, plus the name length
        /// (+26), plus the local extra length (+28). Example: a header at 1000 with a 12-byte name
        /// and 20 bytes of extra gives 1062. Each mismatch goes through ReportError, so U can let
        /// reading continue.
        /// </summary>
        private long GetDataOffset(IZipEntry a, int c)
        {
          long num1 = a.HD();
          this.Reader.A(num1);
          if (this.ReadUInt32() != 67324752)
            this.ReportError(false, new SslChainException(101, "Wrong local header signature"), c);
          this.Reader.A(num1 + 6L);
          int num2 = this.ReadUInt16();
          if (a.HC() != ((num2 & 1) == 1))
            this.ReportError(false, new SslChainException(101, "Encryption bit mismatch"), c);
          if (a.A() != this.ReadUInt16())
            this.ReportError(false, new SslChainException(101, "Compression method mismatch"), c);
          long num3 = this.ReadUInt32();
          // A zero time in the local header is accepted without comparison.
          if (num3 != 0L && a.HM() != num3)
            this.ReportError(true, new SslChainException(101, "Dos time mismatch"), c);
          this.Reader.A(num1 + 26L);
          int num4 = this.ReadUInt16();
          int num5 = this.ReadUInt16();
          long num6 = num1 + 30L + (long) num4 + (long) num5;
          long num7 = 0;
          long num8 = 0;
          long num9;
          // With flag bit 3 set, the CRC and sizes are not checked and the data offset is returned
          // directly.
          if ((num2 & 8) == 8)
          {
            num9 = num6;
          }
          else
          {
            // Fields read here: +14 CRC, +18 compressed size, +22 uncompressed size. A marker
            // leaves the matching num7 or num8 at zero until the local Zip64 field is read.
            this.Reader.A(num1 + 14L);
            if (a.D() != ((long) this.ReadUInt32() & (long) uint.MaxValue))
              this.ReportError(false, new SslChainException(101, "CRC mismatch"), c);
            long num10 = (long) this.ReadUInt32() & (long) uint.MaxValue;
            long num11 = (long) this.ReadUInt32() & (long) uint.MaxValue;
            if (num10 != (long) uint.MaxValue)
              num7 = num10;
            if (num11 != (long) uint.MaxValue)
              num8 = num11;
            // If either size is marked, both are replaced by the HQ and HH of the entry that
            // ParseLocalZip64Extra builds.
            if (num10 == (long) uint.MaxValue || num11 == (long) uint.MaxValue)
            {
              this.Reader.A(num1 + 30L + (long) num4);
              byte[] a1 = new byte[num5];
              for (int index = 0; index < num5; ++index)
                a1[index] = this.Reader.V();
              IZipEntry ud = this.ParseLocalZip64Extra(a1);
              num7 = ud.HQ();
              num8 = ud.HH();
            }
            if (num8 != a.HH())
              this.ReportError(false, new SslChainException(101, "Decompressed size mismatch in local header"), c);
            if (num7 != a.HQ())
              this.ReportError(false, new SslChainException(101, "Ccompressed size mismatch in local header"), c);
            num9 = num6;
          }
          return num9;
        }

        /// <summary>
        /// Writes the low d bytes of c, least significant first. c = -1 with d = 4 writes FF FF FF
        /// FF.
        /// </summary>
        private void WriteLittleEndian(ArchiveFileStream a, long c, int d)
        {
          for (int index = 0; index < d; ++index)
            a.eC((int) (byte) (((ulong) c) >> 8 * index));
        }

        /// <summary>
        /// Copies d bytes from a to c in chunks of up to 2000 through the shared state.Bytes
        /// buffer. A d of -1 or less copies until a read returns fewer bytes than requested, and
        /// any short read also ends a positive copy. When e is given, the loop stops before the
        /// next chunk once e.IsAborted() holds, and e.X(0) is called for each chunk.
        /// </summary>
        private void CopyBytes(ArchiveReader a, ArchiveFileStream c, long d, ZipArchive e)
        {
          if (this.state.Bytes == null)
            this.state.Bytes = new byte[2000];
          long num1 = d;
          while (num1 != 0L)
          {
            if (e != null)
            {
              if (e.IsAborted())
                break;
              e.X(0);
            }
            int num2 = num1 > 2000L || num1 <= -1L ? 2000 : (int) num1;
            int num3 = a.T(this.state.Bytes, 0, num2);
            c.e(this.state.Bytes, 0, num3);
            // Example: d = 4500 copies 2000, 2000, then 500. If the second read returns 1200
            // instead, the copy ends there.
            num1 = num3 == num2 ? num1 - (long) num2 : 0L;
          }
        }

        /// <summary>
        /// Rebuilds the file without the entries whose a[index] is true. The first pass copies each
        /// kept entry's local header and data to a temp file and records its new offset in
        /// numArray. The second pass copies each kept central header, patching in the new offset
        /// and Zip64 field. The end records are then written with the new count, size and offset.
        /// Finally the temp file replaces ArchivePath and the directory is read again.
        /// </summary>
        public void RemoveEntries(bool[] a, ZipArchive c)
        {
          // When Reader.D() is false, the archive is rejected as in-memory before any temp file is
          // created.
          if (!this.Reader.D())
            throw new System.IO.IOException("Delete is not currently supported for in-memory archives.");
          FileHandle tempFile = FileHandle.Create("ipwz", "tmp");
          ArchiveFileStream output = new ArchiveFileStream(tempFile);
          this.Reader.A(0L);
          long[] numArray = new long[this.Entries.Length];
          long num1 = 0;
          int num2 = 0;
          for (int index = 0; index < this.Entries.Length; ++index)
          {
            long num3;
            // Each span runs to the next entry's header offset, or to CentralDirOffset for the
            // last entry, so entries must be in file order with nothing between them. Example:
            // headers at 0, 500 and 1200 with the directory at 2000 give spans of 500, 700 and
            // 800.
            if (index != this.Entries.Length - 1)
              num3 = this.Entries[index + 1].HD() - this.Entries[index].HD();
            else
              num3 = this.CentralDirOffset - this.Entries[index].HD();
            // Kept entries are copied and given the running output offset. Removing the middle
            // entry above copies 500 bytes at offset 0, skips 700, copies 800 at new offset 500,
            // and ends with num1 = 1300.
            if (!a[index])
            {
              ++num2;
              this.CopyBytes(this.Reader, output, num3, c);
              // On abort, the temp file is removed and the archive file and Entries stay as they
              // were.
              if (c.IsAborted())
              {
                output.b();
                tempFile.TryRemove();
                return;
              }
              else
              {
                numArray[index] = num1;
                num1 += num3;
              }
            }
            else
            {
              long num4 = num3;
              // Reader.I takes an int, so spans above one billion bytes are skipped in
              // billion-byte steps.
              for (int count = 1000000000; num4 > (long) count; num4 -= (long) count)
                this.Reader.I(count);
              this.Reader.I((int) num4);
            }
          }
          // Every span, kept or skipped, has been consumed, so the reader now stands at the old
          // central directory. num5 accumulates the size of the new directory.
          int num5 = 0;
          for (int index = 0; index < this.Entries.Length; ++index)
          {
            // Reads the name (+28), comment (+32) and extra (+30) lengths, then moves back to the
            // header start.
            long num6 = this.Reader.Q();
            this.Reader.A(num6 + 28L);
            int count1 = this.ReadUInt16();
            this.Reader.A(num6 + 32L);
            int count2 = this.ReadUInt16();
            this.Reader.A(num6 + 30L);
            int count3 = this.ReadUInt16();
            // Stored sizes: 0xFFFFFFFF marks a value kept in the Zip64 field.
            this.Reader.A(num6 + 20L);
            long storedCompressed = (long) this.ReadUInt32() & 0xFFFFFFFFL;
            long storedUncompressed = (long) this.ReadUInt32() & 0xFFFFFFFFL;
            this.Reader.A(num6);
            // A removed entry's header is skipped whole: 46 fixed bytes plus its three variable
            // parts.
            if (a[index])
            {
              this.Reader.I(46);
              this.Reader.I(count1 + count2 + count3);
            }
            else
            {
              // Size of the new Zip64 field: 8 for each value that needs 64 bits or was stored as
              // a marker, plus 4 for the id and size. A large entry at a small offset gets 8 + 8 +
              // 4 = 20.
              int num7 = 0;
              if (this.Entries[index].HQ() > ZipConstants.Zip64Limit || storedCompressed == 0xFFFFFFFFL)
                num7 += 8;
              if (this.Entries[index].HH() > ZipConstants.Zip64Limit || storedUncompressed == 0xFFFFFFFFL)
                num7 += 8;
              if (numArray[index] > ZipConstants.Zip64Limit)
                num7 += 8;
              if (num7 > 0)
                num7 += 4;
              // Bytes 0-29 are copied unchanged. The new extra length replaces bytes 30-31 and
              // covers the rebuilt Zip64 field plus HG, which no longer holds the old id-1 field
              // if IsZip64 was set during parsing.
              this.CopyBytes(this.Reader, output, 30L, (ZipArchive) null);
              this.WriteLittleEndian(output, (long) (num7 + this.Entries[index].HG().Length), 2);
              this.Reader.I(2);
              // Bytes 32-41 are copied: comment length, disk, internal and external attributes.
              // The new local offset then replaces bytes 42-45, written as the marker when it
              // needs 64 bits.
              this.CopyBytes(this.Reader, output, 10L, (ZipArchive) null);
              if (numArray[index] > ZipConstants.Zip64Limit)
                this.WriteLittleEndian(output, -1L, 4);
              else
                this.WriteLittleEndian(output, numArray[index], 4);
              this.Reader.I(4);
              this.CopyBytes(this.Reader, output, count1, (ZipArchive) null);
              // The Zip64 values are written in the order HH, HQ, offset, and only for the values
              // counted into num7.
              if (num7 > 0)
              {
                this.WriteLittleEndian(output, 1L, 2);
                this.WriteLittleEndian(output, (long) (num7 - 4), 2);
                if (this.Entries[index].HH() > ZipConstants.Zip64Limit || storedUncompressed == 0xFFFFFFFFL)
                  this.WriteLittleEndian(output, this.Entries[index].HH(), 8);
                if (this.Entries[index].HQ() > ZipConstants.Zip64Limit || storedCompressed == 0xFFFFFFFFL)
                  this.WriteLittleEndian(output, this.Entries[index].HQ(), 8);
                if (numArray[index] > ZipConstants.Zip64Limit)
                  this.WriteLittleEndian(output, numArray[index], 8);
              }
              // The old extra data is skipped because HG replaces it, and then the comment is
              // copied.
              output.eC(this.Entries[index].HG());
              this.Reader.I(count3);
              this.CopyBytes(this.Reader, output, count2, (ZipArchive) null);
              // Adds this header's new size so the end records can state the directory size.
              num5 += 46 + count1 + count2 + this.Entries[index].HG().Length + num7;
            }
          }
          // The reader is at the old Zip64 end record. Its first 24 bytes are kept while the
          // counts, directory size and offset are rewritten. The locator's first 8 bytes are kept,
          // and its record offset becomes num1 + num5, right after the new directory.
          if (this.IsZip64)
          {
            this.CopyBytes(this.Reader, output, 24L, (ZipArchive) null);
            this.WriteLittleEndian(output, (long) num2, 8);
            this.WriteLittleEndian(output, (long) num2, 8);
            this.WriteLittleEndian(output, (long) num5, 8);
            this.WriteLittleEndian(output, num1, 8);
            this.Reader.I(32);
            this.CopyBytes(this.Reader, output, 8L, (ZipArchive) null);
            this.WriteLittleEndian(output, num1 + (long) num5, 8);
            this.Reader.I(8);
            this.CopyBytes(this.Reader, output, 4L, (ZipArchive) null);
          }
          // In the classic end record, 8 bytes are kept and both 16-bit counts are capped at
          // 65535, so 70000 kept entries write 65535. The size and offset follow, and with IsZip64
          // the offset is written as the marker.
          this.CopyBytes(this.Reader, output, 8L, (ZipArchive) null);
          long num8 = (long) num2;
          if (num8 > (long) ushort.MaxValue)
            num8 = (long) ushort.MaxValue;
          for (int index = 0; index < 2; ++index)
            this.WriteLittleEndian(output, num8, 2);
          this.WriteLittleEndian(output, (long) num5, 4);
          if (this.IsZip64)
            this.WriteLittleEndian(output, -1L, 4);
          else
            this.WriteLittleEndian(output, num1, 4);
          // Skips the old counts, size and offset (12 bytes), then copies everything after them to
          // the end.
          this.Reader.I(12);
          this.CopyBytes(this.Reader, output, -1L, (ZipArchive) null);
          // output.b and Reader.N are called before the original file is removed. ReplaceFile then
          // moves the temp file into place, and a new reader reads the directory again.
          output.b();
          this.Reader.N();
          FileHandle target = new FileHandle(this.ArchivePath);
          if (!target.TryRemove())
            throw new System.IO.IOException("Unable to overwrite file " + this.ArchivePath + ".");
          this.ReplaceFile(tempFile, target, c.GetInheritPermissions());
          this.Reader = new ArchiveReader(target, "r");
          this.ReadCentralDirectory();
        }

        /// <summary>
        /// Same layout as the other overload, with two differences. Entries flagged in a are
        /// written again from the TarEntry at the same index in c through d.CreateEntry, instead of
        /// being dropped. Every central header is also rebuilt from the IZipEntry values rather
        /// than copied.
        /// </summary>
        public void RemoveEntries(bool[] a, ObjectList c, ZipArchive d)
        {
          if (!this.Reader.D())
            throw new System.IO.IOException("Delete is not currently supported for in-memory archives.");
          FileHandle tempFile = FileHandle.Create("ipwz", "tmp");
          ArchiveFileStream output = new ArchiveFileStream(tempFile);
          this.Reader.A(0L);
          long[] numArray = new long[this.Entries.Length];
          long num1 = 0;
          int num2 = 0;
          for (int index = 0; index < this.Entries.Length; ++index)
          {
            long num3;
            if (index != this.Entries.Length - 1)
              num3 = this.Entries[index + 1].HD() - this.Entries[index].HD();
            else
              num3 = this.CentralDirOffset - this.Entries[index].HD();
            if (!a[index])
            {
              ++num2;
              this.CopyBytes(this.Reader, output, num3, d);
              if (d.IsAborted())
              {
                output.b();
                tempFile.TryRemove();
                return;
              }
              else
              {
                numArray[index] = num1;
                num1 += num3;
              }
            }
            else
            {
              // Replaced entries still count toward num2. Their old data is skipped and the new
              // data goes to output through a ZipWriterFacade. SetStreamFlag(true) is called when
              // d.pc exceeds Zip64SizeThreshold or d already holds 65534 or more entries.
              ++num2;
              long num4 = num3;
              for (int count = 1000000000; num4 > (long) count; num4 -= (long) count)
                this.Reader.I(count);
              this.Reader.I((int) num4);
              ZipWriterFacade writer = new ZipWriterFacade((ByteStream) output, d.CreateCompressor(), this.Charset);
              writer.SetOutputFlag(false);
              if (d.pc > ZipConstants.Zip64SizeThreshold)
                writer.SetStreamFlag(true);
              if (d.Entries.GetCount() >= 65534)
                writer.SetStreamFlag(true);
              IZipEntry a1 = d.CreateEntry(((TarEntry) c.GetValue(index)).GetFullPath(), ((TarEntry) c.GetValue(index)).GetProbePath(), ((TarEntry) c.GetValue(index)).GetFlags(), ((TarEntry) c.GetValue(index)).GetEntryName(), ((TarEntry) c.GetValue(index)).GetSource(), AttributeConverter.D(((TarEntry) c.GetValue(index)).GetFileSize()), writer, ((TarEntry) c.GetValue(index)).GetState(), ((TarEntry) c.GetValue(index)).GetOwner(), ((TarEntry) c.GetValue(index)).IsDone(), ((TarEntry) c.GetValue(index)).GetIndex(), ((TarEntry) c.GetValue(index)).GetHeaderBytes());
              ((TarEntry) d.Entries.GetValue(index)).SetLength(a1.D());
              // When d.op is false, the new entry takes the old slot. num1 is then advanced by HQ,
              // by a 30-byte header plus the encoded name and HG (20 more when W() holds), and by
              // HD and Hs.
              if (!d.op)
              {
                this.Entries[index] = a1;
                numArray[index] = num1;
                num1 += this.Entries[index].HQ();
                num1 += 30L + (long) this.EncodeString(this.Entries[index].Q()).Length + (long) this.Entries[index].HG().Length + (this.Entries[index].W() ? 20L : 0L);
                num1 += this.Entries[index].HD();
                num1 += this.Entries[index].Hs();
              }
            }
          }
          int num5 = 0;
          // Each central header is written field by field: signature, Hu twice, flags from
          // GetGeneralFlags, method, HM, the CRC from D, then the two sizes, each written as the
          // marker when above Zip64Limit.
          for (int index = 0; index < this.Entries.Length; ++index)
          {
            IZipEntry entry = this.Entries[index];
            int num3 = 0;
            int a1 = entry.A();
            this.WriteInt(33639248, output);
            this.WriteShort(entry.Hu(), output);
            this.WriteShort(entry.Hu(), output);
            this.WriteShort(this.GetGeneralFlags(entry), output);
            this.WriteShort((int) (short) a1, output);
            this.WriteInt(entry.HM(), output);
            this.WriteInt((int) entry.D(), output);
            long a2 = entry.HQ();
            if (a2 > ZipConstants.Zip64Limit)
            {
              this.WriteInt(-1, output);
              num3 += 8;
            }
            else
              this.WriteInt((int) a2, output);
            long a3 = entry.HH();
            if (a3 > ZipConstants.Zip64Limit)
            {
              this.WriteInt(-1, output);
              num3 += 8;
            }
            else
              this.WriteInt((int) a3, output);
            if (numArray[index] > ZipConstants.Zip64Limit)
              num3 += 8;
            if (num3 > 0)
              num3 += 4;
            byte[] a4 = this.EncodeString(entry.Q());
            this.WriteShort(a4.Length, output);
            byte[] a5 = (byte[]) entry.HG();
            this.WriteShort(a5.Length + num3, output);
            byte[] a6 = this.EncodeString(entry.He());
            this.WriteShort(a6.Length, output);
            this.WriteShort(0, output);
            // Internal attributes hold only HL, as 0 or 1, and the disk number is always written
            // as 0.
            this.WriteShort(entry.HL() ? 1 : 0, output);
            // A name that passes the Rc4Stubs.EndsWithValue check against "/" must have bit 16 set
            // in Hf, or the rewrite stops with an IOException.
            if (Rc4Stubs.EndsWithValue<string, string>(entry.Q(), "/", 734, 640) && (entry.Hf() & 16) == 0)
              throw new System.IO.IOException("Mismatch in directory attribute.");
            this.WriteInt(entry.Hf(), output);
            if (numArray[index] > ZipConstants.Zip64Limit)
              this.WriteInt(-1, output);
            else
              this.WriteInt((int) numArray[index], output);
            output.e(a4, 0, a4.Length);
            // The original header is still read and skipped to keep the reader aligned on the old
            // central directory.
            long num6 = this.Reader.Q();
            this.Reader.A(num6 + 28L);
            int count1 = this.ReadUInt16();
            this.Reader.A(num6 + 32L);
            int count2 = this.ReadUInt16();
            this.Reader.A(num6 + 30L);
            int count3 = this.ReadUInt16();
            // Skips the old offset and name here. The old extra and comment are skipped after the
            // new ones are written.
            this.Reader.A(num6 + 42L);
            this.Reader.I(4);
            this.Reader.I(count1);
            if (num3 > 0)
            {
              this.WriteLittleEndian(output, 1L, 2);
              this.WriteLittleEndian(output, (long) (num3 - 4), 2);
              if (this.Entries[index].HH() > ZipConstants.Zip64Limit)
                this.WriteLittleEndian(output, this.Entries[index].HH(), 8);
              if (this.Entries[index].HQ() > ZipConstants.Zip64Limit)
                this.WriteLittleEndian(output, this.Entries[index].HQ(), 8);
              if (numArray[index] > ZipConstants.Zip64Limit)
                this.WriteLittleEndian(output, numArray[index], 8);
            }
            output.eC(this.Entries[index].HG());
            this.Reader.I(count3);
            this.Reader.I(count2);
            output.e(a6, 0, a6.Length);
            num5 += 46 + a4.Length + a6.Length + this.Entries[index].HG().Length + num3;
          }
          // The end records are written exactly as in the first overload.
          if (this.IsZip64)
          {
            this.CopyBytes(this.Reader, output, 24L, (ZipArchive) null);
            this.WriteLittleEndian(output, (long) num2, 8);
            this.WriteLittleEndian(output, (long) num2, 8);
            this.WriteLittleEndian(output, (long) num5, 8);
            this.WriteLittleEndian(output, num1, 8);
            this.Reader.I(32);
            this.CopyBytes(this.Reader, output, 8L, (ZipArchive) null);
            this.WriteLittleEndian(output, num1 + (long) num5, 8);
            this.Reader.I(8);
            this.CopyBytes(this.Reader, output, 4L, (ZipArchive) null);
          }
          this.CopyBytes(this.Reader, output, 8L, (ZipArchive) null);
          long num7 = (long) num2;
          if (num7 > (long) ushort.MaxValue)
            num7 = (long) ushort.MaxValue;
          for (int index = 0; index < 2; ++index)
            this.WriteLittleEndian(output, num7, 2);
          this.WriteLittleEndian(output, (long) num5, 4);
          if (this.IsZip64)
            this.WriteLittleEndian(output, -1L, 4);
          else
            this.WriteLittleEndian(output, num1, 4);
          this.Reader.I(12);
          this.CopyBytes(this.Reader, output, -1L, (ZipArchive) null);
          output.b();
          this.Reader.N();
          FileHandle target = new FileHandle(this.ArchivePath);
          if (!target.TryRemove())
            throw new System.IO.IOException("Unable to overwrite file " + this.ArchivePath + ".");
          this.ReplaceFile(tempFile, target, d.GetInheritPermissions());
          this.Reader = new ArchiveReader(target, "r");
          this.ReadCentralDirectory();
        }

        /// <summary>
        /// With d true, both display paths go to BitSieve.t and the temp path is then passed to
        /// MenuStripSequence.DeleteFile. Otherwise TryCopyTo copies the temp file onto the target.
        /// Callers pass GetInheritPermissions from their ZipArchive as d.
        /// </summary>
        private void ReplaceFile(FileHandle a, FileHandle c, bool d)
        {
          if (d)
          {
            BitSieve.t<string, string>(a.GetDisplayPath(), c.GetDisplayPath(), true, '\u0317', 837);
            MenuStripSequence.DeleteFile<string>(a.GetDisplayPath(), 0, 62);
          }
          else
            a.TryCopyTo(c);
        }

        /// <summary>
        /// An HJ() other than -1 is used as stored. Otherwise only bit 0 is built, set when HC()
        /// holds, so an encrypted entry with HJ = -1 gets flags of 1.
        /// </summary>
        private int GetGeneralFlags(IZipEntry a)
        {
          int num;
          if (a.HJ() != -1)
          {
            num = a.HJ();
          }
          else
          {
            num = 0;
            if (a.HC())
              num = num | 1;
          }
          return num;
        }

        /// <summary>
        /// Writes the low byte, then the high byte, and drops higher bits. For example, 0x12345
        /// writes 45 23.
        /// </summary>
        protected internal void WriteShort(int a, ArchiveFileStream c)
        {
          c.eC((int) (byte) a);
          c.eC((int) (byte) (a >> 8));
        }

        /// <summary>
        /// Low 16 bits first, so WriteInt(-1) writes FF FF FF FF.
        /// </summary>
        protected internal void WriteInt(int a, ArchiveFileStream c)
        {
          this.WriteShort(a, c);
          this.WriteShort(a >> 16, c);
        }

        /// <summary>
        /// Eight bytes, low word first; -1 writes eight FF bytes.
        /// </summary>
        protected internal void WriteLong(long a, ArchiveFileStream c)
        {
          this.WriteInt((int) a, c);
          this.WriteInt((int) (a >> 32), c);
        }

        /// <summary>
        /// Mirror of ReadString for output. An SslChainException from the encoder is rethrown as an
        /// IOException naming the charset.
        /// </summary>
        private byte[] EncodeString(string a)
        {
          byte[] buffer;
          try
          {
            buffer = !OidMatcher.E<string, string>(this.Charset, "", 911, 1006) ? ByteArrayHelper.KM(a, this.Charset) : ByteArrayHelper.xE(a);
          }
          catch (SslChainException)
          {
            throw new System.IO.IOException("Invalid encoding " + this.Charset + ".");
          }
          return buffer;
        }

        /// <summary>
        /// Builds the read stream for entry a in three layers. The base is a range over HQ bytes
        /// starting at the GetDataOffset position. A decrypting wrapper is added when HC() holds. A
        /// decoder is chosen by P(), and each decoder gets the CRC masked to 32 bits and the flag
        /// b, which is the negation of HP().
        /// </summary>
        public ByteStream OpenEntryStream(int a)
        {
          if (this.Entries == null)
            throw new SslChainException(199, "Zip file has closed");
          IZipEntry ud = this.GetEntry(a);
          long d = this.GetDataOffset(ud, a);
          int e = (int) ud.P();
          ByteStream stream = new RangeStream(this.Reader, d, ud.HQ());
          // Hx() takes precedence over Ho(). Any other encrypted entry uses PasswordDecryptStream
          // with the password, the CRC and HM.
          if (ud.HC())
          {
            if (this.Password.Length == 0)
              throw new SslChainException(105, "A password is required, but was not supplied.");
            if (ud.Hx())
              stream = new AesDecryptStream2(stream, this.Password, ud.HT(), ud.HQ(), this.Encryption);
            else if (ud.Ho())
            {
              stream = new AesDecryptStream(stream, this.Password, ud.HQ());
            }
            else
            {
              stream = new PasswordDecryptStream(stream, this.Password, ud.D(), ud.HM());
            }
          }
          bool b = !ud.HP();
          // Methods handled: 0 only checks the CRC, 8 uses Inflater, 9 uses Deflate64Inflater, 12
          // uses Bzip2Inflater through CharLookupB, and 98 uses IntLookupB sized by HQ. Any other
          // value throws 199.
          switch (e)
          {
            case 0:
              return (ByteStream) new CrcCheckStream(stream, (int) (ud.D() & (long) uint.MaxValue), b);
            case 8:
              return (ByteStream) new InflateStream(stream, new Inflater(), 4096, (int) (ud.D() & (long) uint.MaxValue), b);
            case 9:
              return (ByteStream) new InflateStream(stream, (Inflater) new Deflate64Inflater(), 4096, (int) (ud.D() & (long) uint.MaxValue), b);
            case 12:
              return (ByteStream) new CharLookupB(stream, new Bzip2Inflater(), 4096, (int) (ud.D() & (long) uint.MaxValue), b);
            case 98:
              return (ByteStream) new InflateStream(stream, (Inflater) new IntLookupB(ud.HQ()), 4096, (int) (ud.D() & (long) uint.MaxValue), b);
            default:
              throw new SslChainException(199, "Unsupported compression method");
          }
        }

        /// <summary>
        /// Skips Reader.N when ReleaseStream has already called it. Setting Entries to null makes
        /// later OpenEntryStream calls throw 199.
        /// </summary>
        public virtual void Close()
        {
          if (!this.released)
            this.Reader.N();
          this.Entries = (IZipEntry[]) null;
        }

        /// <summary>
        /// Calls Reader.N and marks the archive released. When Reader.D() holds, it also records
        /// the file's write time so that ReloadIfChanged and IsModified can compare against it.
        /// </summary>
        public void ReleaseStream()
        {
          this.Reader.N();
          this.released = true;
          if (!this.Reader.D())
            return;
          this.lastWriteTicks = new FileHandle(this.ArchivePath).GetLastWriteTicks();
        }

        /// <summary>
        /// If the archive was released, only the flag is cleared; otherwise Reader.N is called.
        /// lastWriteTicks is reset to 0 either way.
        /// </summary>
        public void RestoreStream()
        {
          if (this.released)
            this.released = false;
          else
            this.Reader.N();
          this.lastWriteTicks = 0L;
        }

        /// <summary>
        /// When Reader.D() holds, opens a new reader on ArchivePath and keeps Entries if the write
        /// time matches lastWriteTicks. Otherwise it drops Entries and reads the directory again,
        /// calling Reader.N before rethrowing an IOException. After RestoreStream the ticks are 0,
        /// so a reload reparses unless the file time also reads 0.
        /// </summary>
        public void ReloadIfChanged()
        {
          if (!this.Reader.D())
            return;
          this.released = false;
          this.Reader = new ArchiveReader(new FileHandle(this.ArchivePath), "r");
          if (this.lastWriteTicks == new FileHandle(this.ArchivePath).GetLastWriteTicks())
            return;
          this.Entries = (IZipEntry[]) null;
          try
          {
            this.ReadCentralDirectory();
          }
          catch (System.IO.IOException ex)
          {
            this.Reader.N();
            throw ex;
          }
        }

        /// <summary>
        /// True only when Reader.D() holds and the file's write time differs from lastWriteTicks.
        /// After RestoreStream, any nonzero write time counts as modified.
        /// </summary>
        public bool IsModified() => this.Reader.D() && this.lastWriteTicks != new FileHandle(this.ArchivePath).GetLastWriteTicks();
    }

}
