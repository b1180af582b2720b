/*
 * Reads ZIP archives and can rewrite them with entries removed. ArchiveReader finds the end
 * record, and the Zip64 records when markers call for them, then builds one EntryHeader per
 * central directory record. On request it checks an entry's local header and stacks streams on the
 * entry's raw bytes: a decryption layer for encrypted entries, then a decompression or
 * CrcCheckStream layer. EntryHeader holds each entry's metadata, packs and unpacks DOS times, and
 * reads or writes the AES extra record. The reader shares the input, the extraData scratch buffer,
 * the isZip64 flag and one aesKeys object, and a constructor must parse the directory before
 * GetEntry, OpenEntryStream or DeleteEntries can be used.
 */
using System;
using System.IO;

namespace App.Metadata
{
    /// <summary>
    /// Metadata of one archive entry, filled from a central directory record or by callers.
    /// encryptionType is 0 for no encryption or the legacy cipher, 1 when
    /// ParseStrongEncryptionHeader recognised an algorithm, and 2 for AES set through SetAes or
    /// SetAesStrength; the Is... predicates combine it with encrypted, aesStrength and aesVersion.
    /// A nonzero dosTime takes precedence over modifiedTime, and the zip64 flag forces the version
    /// needed to 45.
    /// </summary>
    internal sealed class EntryHeader
    {

        #region Fields

        private string fileName;
        /// <summary>
        /// An empty value makes GetEncodedText use PathUtility.Nr instead of Nv.
        /// </summary>
        private string textEncoding = "";
        private string text = "";
        private int aesStrength = 0;
        private int externalAttributes = 0;
        /// <summary>
        /// Only 1 and 2 are tested; any other value makes IsAes, IsStrongAes and HasAesEncryption
        /// false, and IsZipCrypto needs exactly 0.
        /// </summary>
        private int encryptionType = 0;
        /// <summary>
        /// Defaults to 8 until SetCompressionMethod or ParseAesExtra replaces it; for AES entries
        /// the method 99 from the central record is never stored here, so this field holds the real
        /// method.
        /// </summary>
        private int compressionMethod = 8;
        private int compressionLevel = 4;
        private int internalAttributes = 0;
        /// <summary>
        /// crc and both sizes start at -1 and are overwritten from the central record; in the
        /// sizes, 0xFFFFFFFF is the marker ApplyZip64Extra replaces with a 64-bit value.
        /// </summary>
        private long crc = -1;
        private long uncompressedSize = -1;
        private long compressedSize = -1;
        private bool selected = false;
        private bool encrypted = false;
        private bool processed = false;
        private bool skipped = false;
        /// <summary>
        /// Consulted only while dosTime is 0; see GetDosTime and GetModifiedTime.
        /// </summary>
        private long modifiedTime = 0;
        private Int32 dosTime = 0;
        private int flags = -1;
        private int versionNeeded = 20;
        private bool zip64 = false;
        /// <summary>
        /// Starts as an empty array so AddAesExtraField and DeleteEntries can take its Length
        /// directly.
        /// </summary>
        private byte[] extraField = new byte[0];
        private byte[] buffer = null;
        private string comment = "";
        /// <summary>
        /// Public, so a direct assignment bypasses the Zip64 switch in SetHeaderOffset.
        /// </summary>
        public long HeaderOffset = -1;
        private int index = -1;
        /// <summary>
        /// Stays 0 until ParseAesExtra stores 1 or 2; IsAesVersion2 needs 2.
        /// </summary>
        private int aesVersion = 0;

        #endregion


        #region Specification members

        public EntryHeader(string name)
        {
            this.fileName = name;
        }

        public bool IsZip64()
        {
            return zip64;
        }

        public void SetZip64(bool value)
        {
            zip64 = value;
        }
        public string GetName()
        {
            return this.fileName;
        }

        public int GetCompressionMethod()
        {
            return this.compressionMethod;
        }

        public void SetCompressionMethod(int value)
        {
            this.compressionMethod = value;
        }

        public int GetCompressionLevel()
        {
            return this.compressionLevel;
        }

        public void SetCompressionLevel(int value)
        {
            this.compressionLevel = value;
        }

        public int GetStoredMethod()
        {
            // AES entries carry method 99 in their headers; ReadLocalHeader compares the local
            // method with this value, while the real method stays in compressionMethod.
            return (this.IsAes() ? 99 : this.compressionMethod);
        }

        public long GetCrc()
        {
            return crc;
        }

        public void SetCrc(long value)
        {
            crc = value;
        }

        public bool IsSkipped()
        {
            return skipped;
        }

        public void SetSkipped(bool value)
        {
            skipped = value;
        }

        public long GetUncompressedSize()
        {
            return uncompressedSize;
        }

        public void SetUncompressedSize(long value)
        {
            uncompressedSize = value;
        }

        public long GetCompressedSize()
        {
            return compressedSize;
        }

        public void SetCompressedSize(long value)
        {
            compressedSize = value;
        }

        public bool IsEncrypted()
        {
            return encrypted;
        }

        public void SetEncrypted(bool value)
        {
            encrypted = value;
        }

        public bool IsAes()
        {
            return this.encryptionType == 2;
        }

        public bool IsAesVersion2()
        {
            return (this.encryptionType == 2 && this.aesVersion == 2);
        }

        /// <summary>
        /// True only for encrypted entries of type 0; OpenEntryStream reaches ZipCryptoStream in
        /// that case because neither AES test matches.
        /// </summary>
        public bool IsZipCrypto()
        {
            return (encrypted && this.encryptionType == 0);
        }

        public void SetAes(bool value)
        {
            // Clearing sets type 0, which also undoes a strong-encryption type 1.
            this.encryptionType = ((!value) ? 0 : 2);
        }

        public bool HasAesEncryption()
        {
            return (this.IsAes() || this.IsStrongAes());
        }

        public bool IsStrongAes()
        {
            // Type 1 with strength 0, left by an unrecognised algorithm ID, is not strong AES, so
            // OpenEntryStream falls through to ZipCryptoStream for it.
            return (this.encryptionType == 1 && (this.aesStrength == 1 || this.aesStrength == 2 || this.aesStrength == 3));
        }

        public void SetAesStrength(int value)
        {
            // The type becomes 2 for any value, but aesStrength changes only for 1, 2 or 3;
            // SetAesStrength(5) keeps the previous strength.
            this.encryptionType = 2;

            if (value == 1)
                this.aesStrength = 1;
            else if (value == 2)
                this.aesStrength = 2;
            else if (value == 3)
                this.aesStrength = 3;
        }

        public int GetAesStrength()
        {
            return this.aesStrength;
        }

        public bool IsSelected()
        {
            return selected;
        }

        public void SetSelected(bool value)
        {
            selected = value;
        }

        public byte[] GetBuffer()
        {
            return buffer;
        }

        public void SetBuffer(byte[] value)
        {
            buffer = value;
        }

        public void SetTextEncoding(string value)
        {
            textEncoding = value;
        }

        public void SetText(string value)
        {
            this.text = value;
        }

        public byte[] GetEncodedText()
        {
            // Empty text gives an empty array without consulting the encoding.
            if (this.text.Equals(""))
                return new byte[0];
            else if (textEncoding.Equals(""))
                return PathUtility.Nr(this.text);
            else
                return PathUtility.Nv(this.text, textEncoding);
        }
        public void SetFlags(int value)
        {
            flags = value;
        }

        public int GetFlags()
        {
            return flags;
        }

        public byte[] GetExtraField()
        {
            return extraField;
        }

        public void SetExtraField(byte[] value)
        {
            extraField = value;
        }

        public void SetIndex(int value)
        {
            this.index = value;
        }

        public long GetHeaderOffset()
        {
            return HeaderOffset;
        }

        public void SetHeaderOffset(long value)
        {
            HeaderOffset = value;

            // Offsets above Limits.u switch the entry to Zip64, which also raises GetVersionNeeded
            // to 45; a smaller offset never clears the flag.
            if (HeaderOffset > Limits.u)
                SetZip64(true);
        }

        public int GetExternalAttributes()
        {
            return this.externalAttributes;
        }

        public void SetExternalAttributes(int value)
        {
            this.externalAttributes = value;
        }

        public bool IsProcessed()
        {
            return processed;
        }

        public void SetProcessed(bool value)
        {
            processed = value;
        }
        public string GetComment()
        {
            return comment;
        }
        public void SetComment(string value)
        {
            comment = value;
        }

        public int GetVersionNeeded()
        {
            // zip64 overrides whatever SetVersionNeeded stored.
            if (zip64)
                return 45;
            else
                return this.versionNeeded;
        }

        public void SetVersionNeeded(int value)
        {
            this.versionNeeded = value;
        }

        public void SetInternalAttributes(int value)
        {
            this.internalAttributes = value;
        }
        public void ParseAesExtra(byte[] data)
        {
            // The body must be exactly 7 bytes: a 2-byte version at 0, two bytes not read here,
            // the strength at 4 and the real compression method at 5..6. This is the layout
            // AddAesExtraField writes after its 4-byte record header.
            if (data.Length != 7)
                throw new IOException("AES: Unrecognized format for extra data.");

            // Only versions 1 and 2 pass; IsAesVersion2 later uses the value to turn off CRC
            // checking.
            this.aesVersion = ArchiveReader.ReadShort(data, 0x00);

            if (this.aesVersion != 0x01 && this.aesVersion != 0x02)
            {
                throw new IOException("AES: Unknown specification. [" +
                    this.aesVersion + "]");
            }

            this.aesStrength = data[0x04];

            // Little-endian, so bytes 0x08 0x00 give method 8, which OpenEntryStream then uses to
            // pick the decoder.
            this.SetCompressionMethod(ArchiveReader.ReadShort(data, 0x05));
        }
        public void ParseStrongEncryptionHeader(byte[] header)
        {
            // Reads four little-endian 16-bit values at offsets 0, 2, 4 and 6; only format and
            // algorithm change the entry.
            int format = ArchiveReader.ReadShort(header, 0x0000);
            int algorithm = ArchiveReader.ReadShort(header, 0x0002);
            int bitLength = ArchiveReader.ReadShort(header, 0x0004);
            int headerFlags = ArchiveReader.ReadShort(header, 0x0006);

            // Only format 2 changes the entry. Each of the three algorithm IDs maps to strength 1,
            // 2 or 3, and any other ID leaves aesStrength as it was, so a strength of 0 keeps
            // IsStrongAes false.
            if (format == 0x02)
            {
                this.encryptionType = 1;

                if (algorithm == 0x660E)
                    this.aesStrength = 0x01;
                else if (algorithm == 0x660F)
                    this.aesStrength = 0x02;
                else if (algorithm == 0x6610)
                    this.aesStrength = 0x03;
            }
        }
        public void AddAesExtraField()
        {
            // Builds an 11-byte record: header ID 0x9901 low byte first (the ID
            // ReadCentralDirectory looks up), body size 7, version 2, two fixed bytes, the
            // strength byte, and the compression method low byte first.
            byte[] record = new byte[0x0B];
            record[0x00] = 0x01;
            record[0x01] = 0x99;
            record[0x02] = 0x07;
            record[0x03] = 0x00;
            record[0x04] = 0x02;
            record[0x05] = 0x00;
            record[0x06] = 0x41;
            record[0x07] = 0x45;
            record[0x08] = (byte)this.aesStrength;
            record[0x09] = (byte)((this.compressionMethod & 0xFF));
            record[0x0A] = (byte)((this.compressionMethod >> 0x08) & 0xFF);

            // The record is appended after the existing extra bytes, so a second call leaves two
            // AES records.
            byte[] combined = new byte[extraField.Length + 0x0B];
            ArrayUtility.k(extraField, 0x00, combined, 0x00, extraField.Length);
            ArrayUtility.k(record, 0x00, combined, extraField.Length, 0x0B);

            extraField = combined;
        }

        public int GetDosTime()
        {
            // A stored DOS time wins; otherwise one is packed from modifiedTime.
            if (dosTime != 0)
                return dosTime;

            System.DateTime date = new System.DateTime(DosTime.Nb(modifiedTime));

            // Years before 1980 cannot be packed and give 0, the same value the dosTime field uses
            // for none.
            if (date.Year < 1980)
                return 0x00;

            // Year offset goes in bits 25-31, month 21-24, day 16-20, hour 11-15, minute 5-10 and
            // halved seconds 0-4, so 59 seconds are stored as 29 and read back as 58. The year
            // offset is masked to 7 bits, so 128 wraps to 0, and offsets of 64 or more set the
            // sign bit of the returned int.
            return (((date.Year - 1980) & 0x7F) << 0x19 |
                date.Month << 0x15 | date.Day << 0x10 | date.Hour << 0x0B |
                date.Minute << 0x05 | date.Second >> 0x01);
        }

        public void SetModifiedTime(long value)
        {
            // Clearing dosTime lets the new modifiedTime take effect in both getters; otherwise
            // the old DOS value would keep winning.
            dosTime = 0;
            modifiedTime = value;
        }

        public void SetDosTime(int value)
        {
            // modifiedTime is left alone and remains the fallback when this value decodes to an
            // invalid date.
            dosTime = value;
        }

        public long GetModifiedTime()
        {
            if (this.dosTime != 0)
                return this.FromDosTime(dosTime);
            else
                return modifiedTime;
        }
        public long FromDosTime(int value)
        {
            // Reverses the packing in GetDosTime; the 5-bit second field doubled gives 0..62.
            int second = 2 * (value & 0x1F);
            int minute = (value >> 0x05) & 0x3F;
            int hour = (value >> 0x0B) & 0x1F;
            int day = (value >> 0x10) & 0x1F;
            int month = (value >> 0x15) & 0x0F;
            int year = ((value >> 0x19) & 0x7F) + 1980;

            // Out-of-range fields make the DateTime constructor throw, and modifiedTime is then
            // returned unchanged; a second field of 0x1F (62 seconds) or a month field of 0 both
            // end here.
            try
            {
                System.DateTime date = new System.DateTime(year, month, day, hour, minute, second);

                return DosTime.NG(date.Ticks);
            }
            catch
            {
                return modifiedTime;
            }
        }

        #endregion
    }

    #region zip crypto decrypt stream

    /// <summary>
    /// Decrypts data under the legacy cipher: each ciphertext byte is XORed with keys.cG(), and the
    /// resulting plain byte is passed to keys.cc. Because every byte changes the key state, bytes
    /// must be consumed strictly in order through one instance. The constructor consumes and checks
    /// the 12-byte encryption header before any data is read.
    /// </summary>
    internal sealed class ZipCryptoStream : ArchiveStream
    {
        #region Fields

        internal ArchiveStream input;
        internal uac keys;
        internal long crc;
        internal long dosTime;

        #endregion Fields


        #region Constructors

        public ZipCryptoStream(ArchiveStream input, byte[] password, long crc, long dosTime)
        {
            this.input = input;

            // keys is built from the password once, and its state advances with every byte handled
            // by ReadHeader, Nx and v.
            keys = new uac(password);
            this.crc = crc;
            this.dosTime = dosTime;

            // Runs inside the constructor, so a wrong password surfaces as an ArchiveException
            // from the constructor call in OpenEntryStream.
            this.ReadHeader();
        }

        #endregion Constructors


        #region Methods

        private void ReadHeader()
        {
            for (Int32 i = 0; i < 12; i++)
            {
                int value = this.input.Nx();

                // Only the last of the 12 header bytes is checked. After decryption it must equal
                // bits 24-31 of the CRC or bits 8-15 of the DOS time, and either match is
                // accepted.
                if (i == 11)
                {
                    byte check = (byte)(value ^ keys.cG());

                    byte crcCheck = (byte)(crc >> 0x18);
                    byte timeCheck = (byte)(this.dosTime >> 0x08);

                    if (check != crcCheck && check != timeCheck)
                        throw new ArchiveException(0x69, "The password supplied is incorrect.");
                }

                // Every header byte, including the checked one, feeds the keys in decrypted form,
                // so the data that follows starts from the right state.
                keys.cc((byte)(value ^ keys.cG()));
            }
        }

        public override int Nx()
        {
            int value = this.input.Nx();

            // -1 is passed through without touching keys, so reaching the end leaves the state
            // unchanged.
            if (value == -1)
                return -1;

            int plain = (value & 0xFF) ^ keys.cG();

            keys.cc((byte)plain);

            return plain & 0xFF;
        }

        public override int v(byte[] buffer, int offset, int count)
        {
            int read = this.input.v(buffer, offset, count);

            // Only the bytes actually read are decrypted in place; a read of 0 or less leaves both
            // buffer and keys untouched.
            for (int i = 0; i < read; i++)
            {
                buffer[offset + i] = (byte)((buffer[offset + i] & 0xFF) ^ keys.cG());
                keys.cc(buffer[offset + i]);
            }

            return read;
        }

        #endregion Methods
    }

    #endregion zip crypto decrypt stream

    #region crc check stream

    /// <summary>
    /// Passes reads through while adding every byte returned by v to a CRC-32, and compares the
    /// total with the expected value only in NZ. With check false no Crc32 is created and NZ
    /// compares nothing. The single-byte reads Nb and Nx throw, so callers must use v.
    /// </summary>
    internal sealed class CrcCheckStream : ArchiveStream
    {
        #region Fields

        internal ArchiveStream input;
        internal Crc32 checksum;
        internal Int32 expectedCrc;

        #endregion Fields


        #region Constructors

        public CrcCheckStream(ArchiveStream input, Int32 crc, bool check)
        {
            this.input = input;

            // checksum stays null when check is false, and both v and NZ test for that.
            if (check)
            {
                checksum = new Crc32();
                expectedCrc = crc;
            }
        }

        #endregion Constructors


        #region Overriden base stream methods

        public override int Nb()
        {
            throw new IOException("Method not supported");
        }

        public override int Nx()
        {
            throw new IOException("Method not supported");
        }

        /// <summary>
        /// Forwarded to input without touching checksum, so bytes passed over through NY are not
        /// part of the computed CRC.
        /// </summary>
        public override long NY(long count)
        {
            return this.input.NY(count);
        }

        public override int v(byte[] buffer, int offset, int count)
        {
            int read = this.input.v(buffer, offset, count);

            if (checksum != null)
                checksum.Append(buffer, offset, read);

            return read;
        }

        public override void NZ()
        {
            // input.NZ runs first, so the mismatch exception comes after it has already run.
            this.input.NZ();

            if (checksum != null)
            {
                // The expected value arrives as an Int32 built from crc & 0xFFFFFFFF; casting back
                // to uint restores all 32 bits, so 0xFFFFFFFF arrives as -1 and compares as
                // 0xFFFFFFFF.
                if ((uint)expectedCrc != checksum.GetChecksum())
                    throw new ArchiveException(0x7F, "The CRC checksum is incorrect.");
            }
        }

        #endregion Overriden base stream methods
    }
    #endregion crc check stream

    #region zip object definitions and enumerators

    #region zip object list enumeration

    /// <summary>
    /// Reads the directory and the entries of a zip archive.
    /// </summary>
    internal class ArchiveReader
    {
        #region Enumeration definitions

        /// <summary>
        /// Archive input.
        /// </summary>
        internal uaN input;
        /// <summary>
        /// One element per central record, in directory order; GetEntry and OpenEntryStream index
        /// it directly. Close sets it to null, and Resume does too while it re-reads.
        /// </summary>
        internal EntryHeader[] entries;

        #endregion Enumeration definitions


        #region Fields

        /// <summary>
        /// Component that receives error reports.
        /// </summary>
        private IExtensionBase owner;
        /// <summary>
        /// Allocated by CopyBytes on first use with 2000 bytes and reused afterwards.
        /// </summary>
        private byte[] copyBuffer;
        /// <summary>
        /// Set when the file is larger than SizeLimit, when the end record holds a 0xFFFFFFFF or
        /// 0xFFFF marker, or when a central record holds a 0xFFFFFFFF field; nothing here resets
        /// it. DeleteEntries uses it to decide whether to write the Zip64 trailer records.
        /// </summary>
        protected internal bool isZip64 = false;
        /// <summary>
        /// When true, the disk-count and version checks in ReadZip64EndOfCentralDirectory are
        /// skipped.
        /// </summary>
        private bool lenient = false;
        /// <summary>
        /// Created when the first AES entry is parsed and passed to every uJN built by
        /// OpenEntryStream.
        /// </summary>
        internal uJq aesKeys = null;
        /// <summary>
        /// Taken from the end record or the Zip64 record; DeleteEntries also treats it as the end
        /// of the last entry's data.
        /// </summary>
        internal long centralDirectoryOffset = 0L;
        internal string encoding = "";
        internal string comment = "";
        internal string fileName = "";
        /// <summary>
        /// An empty array means no password; OpenEntryStream refuses encrypted entries while it
        /// stays empty.
        /// </summary>
        protected internal byte[] password = new byte[0];
        public Int32 EntryCount = -1;
        /// <summary>
        /// Scratch buffer shared by FindExtraField's removal mode and the Zip64 helpers; each
        /// removal overwrites it, so callers read it back immediately.
        /// </summary>
        internal byte[] extraData = null;
        /// <summary>
        /// The PathInfo.ck() value saved by Suspend; CancelSuspend resets it to 0.
        /// </summary>
        private long lastModified = 0;
        /// <summary>
        /// True between Suspend and Resume or CancelSuspend; Close skips input.oq while it is set.
        /// </summary>
        private bool suspended = false;

        #endregion Fields


        #region Specification implementation

        /// <summary>
        /// Sets the component that receives error reports.
        /// </summary>
        /// <param name="owner">The owning component.</param>
        public ArchiveReader(IExtensionBase owner)
        {
            this.owner = owner;
        }

        public ArchiveReader(string path, string encoding, IExtensionBase owner, bool lenient) : this(owner)
        {
            this.lenient = lenient;
            this.encoding = encoding;
            this.fileName = path;

            PathInfo file = new PathInfo(path);

            // When file.cJ() exceeds SizeLimit, the Zip64 flag is set before any record is parsed.
            if (file.cJ() > ArchiveReader.SizeLimit)
                isZip64 = true;

            input = new uaN(file, "r");

            try
            {
                ReadCentralDirectory();
            }
            catch (Exception ex)
            {
                input.oq();
                throw ex;
            }
        }

        public ArchiveReader(byte[] data, string encoding, IExtensionBase owner, bool lenient) : this(owner)
        {
            this.lenient = lenient;
            this.encoding = encoding;
            // fileName stays empty here, and it is the name ReportError passes to owner.k.
            this.fileName = "";

            input = new uaN(data);

            ReadCentralDirectory();
        }
        public ArchiveReader(ArchiveStream stream, string encoding, IExtensionBase owner, bool lenient) : this(owner)
        {
            this.lenient = lenient;
            this.encoding = encoding;
            this.fileName = "";

            input = new uaN(stream);

            ReadCentralDirectory();
        }

        public virtual void SetPassword(byte[] value)
        {
            password = value;
        }

        private static long ReadLittleEndian(byte[] data, int offset, int length)
        {
            // The whole span offset..offset+length-1 must lie inside data; ReadShort on a 7-byte
            // array passes at offset 5 (5 > 5 is false) and throws IOException at offset 6.
            if (offset > data.Length - length)
                throw new IOException("Internal out of bounds error " +
                    "in ParseLeShort.");

            long value = 0;

            // Reads from the last byte down, so the first byte ends up lowest: 0x34 0x12 gives
            // 0x1234. With 8 bytes the top bit lands in the sign, so values of 2^63 or more come
            // back negative.
            for (int i = length - 1; i >= 0; i--)
                value = (value << 0x08) | (data[offset + i] & 0xFF);

            return value;
        }

        public static int ReadShort(byte[] data, int offset)
        {
            return (int)ReadLittleEndian(data, offset, 0x0002);
        }

        public static long ReadLong(byte[] data, int offset)
        {
            return ReadLittleEndian(data, offset, 0x0008);
        }

        internal int ReadByte()
        {
            return (input.ou() & 0xFF);
        }

        internal int ReadUInt16()
        {
            // C# evaluates operands left to right, so the first byte read is the low one: 0x50
            // 0x4B gives 0x4B50.
            return (ReadByte() | (ReadByte() << 0x08));
        }

        internal int ReadInt32()
        {
            // The low half comes first; a high half of 0x8000 or more gives a negative int, which
            // callers mask with 0xFFFFFFFFL when they need the unsigned value.
            return (ReadUInt16() | (ReadUInt16() << 0x10));
        }

        internal long ReadInt64()
        {
            // Each half is masked before combining, so a negative low half cannot fill the upper
            // 32 bits with ones.
            return ((ReadInt32() & 0xFFFFFFFFL) | ((ReadInt32() & 0xFFFFFFFFL) << 0x20));
        }

        internal string ReadString(int length)
        {
            byte[] data = new byte[length];

            input.I(data, 0x00, data.Length);

            // An empty encoding selects PathUtility.NI; otherwise Nf is used with the configured
            // encoding.
            string value = (encoding.Equals("")
                            ? PathUtility.NI(data)
                            : PathUtility.Nf(data, encoding));

            return value;
        }

        internal void ReadZip64EndOfCentralDirectory(long endOffset)
        {
            /* Search backwards for the Zip64 end of central directory locator. */
            long position = endOffset - 20 + 0x01;

            // The locator is a fixed 20-byte record ending where the end record begins, so the
            // first probe is endOffset - 20; the +1 above is undone by the decrement at the top of
            // each pass. Each failed probe moves one byte back.
            do
            {
                position -= 0x01;

                // The search gives up when position goes negative or lies more than 65557 bytes
                // from the end, which is 22 + 0xFFFF: the end record plus the longest comment its
                // 16-bit length can describe.
                if (position < 0x00 || input.cZ() - position > 65557)
                    throw new ArchiveException(0x65, "The central directory was not found.");

                input.cc(position);
            }
            while (ReadInt32() != 0x07064B50);

            // After the locator signature come the disk holding the Zip64 record (must be 0), that
            // record's 8-byte offset, and the total disk count, which must be 1 unless lenient.
            if (ReadInt32() != 0x00)
                throw new ArchiveException(0x65, "Archives spanning multiple disks are " +
                    "not supported.");
            long recordOffset = ReadInt64();

            if (!this.lenient && ReadInt32() != 0x01)
                throw new ArchiveException(0x65, "Archives spanning multiple disks are " +
                    "not supported.");

            // recordOffset is used as read, and the Zip64 end record must begin there with its own
            // signature.
            input.cc(recordOffset);

            Int32 signature = ReadInt32();

            if (signature != 0x06064B50)
            {
                throw new ArchiveException(0x65, "The Zip64 central directory was not " +
                    "found.");
            }

            // The 8-byte record size and the 2-byte version-made-by are passed over; the version
            // needed that follows may not exceed 45 unless lenient.
            ReadInt64();
            ReadUInt16();

            Int32 version = ReadUInt16();

            if (!this.lenient && version > 45)
            {
                throw new ArchiveException(0x65, "The archive was created using an " +
                    "unsupported version of Zip.");
            }

            // This 8-byte read covers both 4-byte disk-number fields at once, so both must be
            // zero.
            long disks = ReadInt64();

            if (disks != 0x00)
                throw new ArchiveException(0x65, "Archives spanning multiple disks are " +
                    "not supported.");
            // The count of entries on this disk is skipped; only the total is used.
            ReadInt64();
            long total = ReadInt64();

            /* Each central directory record takes at least 46 bytes of the archive. */
            if (total < 0x00 || total > Int32.MaxValue || total > input.cZ() / 46)
                throw new ArchiveException(0x65, "Invalid number of entries in the Zip64 " +
                    "central directory.");

            // A 4600-byte input accepts at most 100 entries, and the checks above make the cast to
            // int lossless.
            EntryCount = (int)total;

            // The directory size is skipped; the offset that follows replaces the one from the
            // classic end record.
            ReadInt64();

            /* Get central directory byte offset. */
            centralDirectoryOffset = ReadInt64();
        }

        /// <summary>
        /// Removes the Zip64 record (header ID 1) from extraData and returns its body, or an empty
        /// array when there is none.
        /// </summary>
        private byte[] TakeZip64Extra()
        {
            return this.FindExtraField(extraData, 0x01, true);

        }

        /// <summary>
        /// Walks records made of a 2-byte ID, a 2-byte size and a body, and returns the first
        /// matching body, or an empty array when the walk ends exactly at data.Length. A size
        /// running past the end throws ArchiveException: on the next pass for a skipped record, and
        /// before copying for the matching one.
        /// </summary>
        private byte[] FindExtraField(byte[] data, int headerId, bool remove)
        {
            // Empty input gives an empty result, while 1 to 3 bytes throw.
            if (data.Length == 0) return new byte[0];

            if (data.Length < 0x04)
                throw new ArchiveException(0x65, "Invalid format for extra data.");

            for (int offset = 0x00; true; )
            {
                if (offset == data.Length)
                    return new byte[0];

                if (data.Length < offset + 0x04)
                    throw new ArchiveException(0x65, "Invalid format for extra data.");

                int id = ReadShort(data, offset);
                Int32 size = ReadShort(data, offset + 0x02);

                if (id != headerId)
                {
                    offset += 0x04 + size;
                    continue;
                }

                byte[] field = new byte[size];

                if (offset + 0x04 + size > data.Length)
                    throw new ArchiveException(0x65, "Unexpected end to extra data.");

                ArrayUtility.k(data, offset + 0x04, field, 0x00, field.Length);

                if (!remove) return field;

                // With remove, extraData becomes a copy of data with this record cut out, whatever
                // it held before. A 12-byte Zip64 record followed by an 11-byte AES record leaves
                // just the 11 AES bytes.
                extraData = new byte[data.Length - (field.Length + 0x04)];

                // Bytes before the record keep their place; bytes after it move down by the
                // record's 4 + size bytes.
                ArrayUtility.k(data, 0x00, extraData, 0x00, offset);
                ArrayUtility.k(data, offset + 0x04 + field.Length, extraData, offset,
                    extraData.Length - offset);

                return field;
            }
        }

        /// <summary>
        /// Moves the entry's Zip64 record out of its extra field and fills each 32-bit field marked
        /// 0xFFFFFFFF from it. Because the stored extra field no longer holds Zip64 data,
        /// DeleteEntries can write a fresh Zip64 record followed by that field without duplicating
        /// it.
        /// </summary>
        private void ApplyZip64Extra(EntryHeader entry)
        {
            byte[] extra = entry.GetExtraField();
            extraData = extra;

            byte[] zip64 = TakeZip64Extra();

            extra = extraData;
            entry.SetExtraField(extra);

            if (zip64.Length > 0x00)
                entry.SetZip64(true);

            // The Zip64 body holds only the marked values, in the order uncompressed, compressed,
            // header offset, and offset advances only past values read. With only the header
            // offset marked it is read from bytes 0..7. A marked value missing from the record
            // makes ReadLong throw IOException.
            Int32 offset = 0;

            if (entry.GetUncompressedSize() == 0xFFFFFFFFL)
            {
                entry.SetUncompressedSize(ReadLong(zip64, offset));
                offset += 0x08;
            }

            if (entry.GetCompressedSize() == 0xFFFFFFFFL)
            {
                entry.SetCompressedSize(ReadLong(zip64, offset));
                offset += 0x08;
            }

            if (entry.GetHeaderOffset() == 0xFFFFFFFFL)
            {
                // SetHeaderOffset also marks the entry as Zip64 when the value exceeds Limits.u.
                entry.SetHeaderOffset(ReadLong(zip64, offset));
                offset += 0x08;
            }
        }

        /// <summary>
        /// Reads a local header's Zip64 record, which must hold the uncompressed and then the
        /// compressed size and nothing else. A shorter or absent record makes ReadLong throw
        /// IOException, and a longer one fails the length check. The EntryHeader only carries the
        /// two values back to ReadLocalHeader.
        /// </summary>
        private EntryHeader ParseLocalZip64Extra(byte[] extra)
        {
            EntryHeader entry = new EntryHeader("dummy");

            // Overwrites the shared extraData scratch.
            extraData = extra;

            byte[] zip64 = TakeZip64Extra();
            
            int offset = 0;

            entry.SetUncompressedSize(ReadLong(zip64, offset));
            offset += 0x08;

            entry.SetCompressedSize(ReadLong(zip64, offset));
            offset += 0x08;

            if (offset != zip64.Length)
                throw new ArchiveException(0x65, "Invalid Zip64 Local Extra Data Header. " +
                    "[" + offset + "]");

            return entry;
        }

        /// <summary>
        /// Parses the central directory of the archive.
        /// </summary>
        internal void ReadCentralDirectory()
        {
            /* Find start of final 22 bytes of central directory. */
            long position = input.cZ() - 22;

            // Scans back one byte at a time from length - 22 for the end record signature, so the
            // first probe is at length - 22 itself because of the post-decrement. It gives up more
            // than 22 + 0xFFFF bytes from the end.
            do
            {
                if (position < 0x00 || input.cZ() - position > 65557)
                    throw new ArchiveException(0x65, "The central directory was not " +
                        "found.");

                input.cc(position--);
            }
            while (ReadInt32() != 0x06054B50);

            /* 
             * Data at start + 4: number of this disk, eg. 00 00.
             */
            long start = input.cx() - 4;

            // start is the offset of the signature itself, and the fields below are read at fixed
            // distances from it; a nonzero disk number rejects the archive.
            if (ReadUInt16() != 0x00)
                throw new ArchiveException(0x65, "Archives spanning multiple disks are " +
                    "not supported.");

            /* Data at start + 10: total number of entries. */
            input.cc(start + 10);
            // Total entry count; 0xFFFF is the Zip64 marker tested below.
            EntryCount = ReadUInt16();

            /* Data at start + 16: central directory offset. */
            input.cc(start + 16);
            // Masked to unsigned. A value of 0xFFFFFFFF or a count of 0xFFFF sends reading to the
            // Zip64 records, which replace both values, and the locator search starts from start.
            centralDirectoryOffset = ReadInt32() & 0xFFFFFFFFL;

            if (centralDirectoryOffset == 0xFFFFFFFFL || EntryCount == 0xFFFF)
            {
                isZip64 = true;
                this.ReadZip64EndOfCentralDirectory(start);
            }

            /* Data at start + 20: archive comment length. */
            input.cc(start + 20);

            Int32 commentLength = ReadUInt16();

            // The comment follows the 22-byte fixed part; without one, the comment field stays as
            // it was.
            if (commentLength > 0x00)
                comment = this.ReadString(commentLength);

            /* Seek to central directory. */
            input.cc(centralDirectoryOffset);

            /* Parse central directory. */
            entries = new EntryHeader[EntryCount];

            // Each record starts where the previous one ended: after 46 fixed bytes, the name, the
            // extra field and the comment, all consumed in order below.
            for (int i = 0x00; i < EntryCount; i++)
            {
                long headerStart = input.cx();

                // A bad signature on any record fails the whole parse.
                if (ReadInt32() != 0x02014B50)
                    throw new ArchiveException(0x65, "Wrong central directory signature.");

                /* Skip non essential data. */
                input.cc(headerStart + 0x06);

                /* Data at headerStart + 6: Version needed to extract. */
                Int32 versionNeeded = ReadUInt16();

                /* Data at headerStart + 8: general purpose bit flag. */
                input.cc(headerStart + 0x08);
                // Bit 0 marks encryption; bit 6 (0x40) is checked below for strong encryption.
                Int32 flags = ReadUInt16();
                bool encrypted = ((flags & 0x01) == 0x01);

                /* Data at headerStart + 10: Compression method. */
                Int32 method = ReadUInt16();

                /* Data at headerStart + 12: Last file mod time and date. */
                Int32 dosTime = ReadInt32();

                /* Data at headerStart + 16: CRC 32. */
                Int32 crc = ReadInt32();

                /* Data at headerStart + 20: Compressed file size. */
                long compressedSize = ReadInt32() & 0xFFFFFFFFL;

                /* Data at headerStart + 24: Uncompressed file size. */
                long uncompressedSize = ReadInt32() & 0xFFFFFFFFL;

                /* Data at headerStart + 28: File name length. */
                Int32 nameLength = ReadUInt16();

                /* Data at headerStart + 30: Extra field length. */
                Int32 extraLength = ReadUInt16();

                /* Data at headerStart + 32: File comment length. */
                Int32 entryCommentLength = ReadUInt16();

                /* Disk number start - not important. */
                ReadUInt16();

                /* Internal file attributes - not important. */
                ReadUInt16();

                /* External file attributes. */
                Int32 externalAttributes = ReadInt32();

                /* Data at headerStart + 42: Relative offset of local header. */
                input.cc(headerStart + 0x2A);
                // Masked to unsigned, so offsets between 2 GiB and 4 GiB stay positive.
                long headerOffset = ReadInt32() & 0xFFFFFFFFL;

                // Any field at 0xFFFFFFFF sets the archive-wide flag before the extra field is
                // examined, so ApplyZip64Extra runs for this entry and for every later one.
                if (headerOffset == 0xFFFFFFFFL || compressedSize == 0xFFFFFFFFL || uncompressedSize == 0xFFFFFFFFL)
                    isZip64 = true;

                /* File name at headerStart + 46. */
                string name = this.ReadString(nameLength);

                EntryHeader entry = new EntryHeader(name);

                // Method 99 marks AES; the entry keeps its default method until ParseAesExtra
                // stores the real one.
                if (method != 0x63)
                    entry.SetCompressionMethod(method);
                else
                    entry.SetAes(true);

                // crc was read as a signed int, and masking restores 0..0xFFFFFFFF, so -1 becomes
                // 0xFFFFFFFF.
                entry.SetCrc(crc & 0xFFFFFFFFL);

                /* A size of 0xFFFFFFFF indicates Zip64. */
                entry.SetUncompressedSize(uncompressedSize);
                entry.SetCompressedSize(compressedSize);

                /* Last modification time. */
                entry.SetDosTime(dosTime);

                /* General purpose bit flag. */
                entry.SetEncrypted(encrypted);
                entry.SetFlags(flags);
                entry.SetVersionNeeded(versionNeeded);

                /* External attributes. */
                entry.SetExternalAttributes(externalAttributes);
                entry.SetIndex(i);

                /* Local header offset. */
                entry.SetHeaderOffset(headerOffset);

                if (extraLength > 0x00)
                {
                    /* Extra field. */
                    byte[] extra = new byte[extraLength];
                    // The local extra array keeps all the original bytes, so the strong-encryption
                    // and AES lookups below still see every record after ApplyZip64Extra strips
                    // the Zip64 one from the entry.
                    input.I(extra, 0x00, extraLength);
                    entry.SetExtraField(extra);

                    if (isZip64)
                        this.ApplyZip64Extra(entry);

                    /* If bit 6 is set, then PKWARE strong encryption was used. */
                    bool strong = ((flags & 0x40) != 0x00);

                    if (strong)
                    {
                        // An empty body leaves the entry's encryption type unchanged.
                        byte[] header = this.FindExtraField(extra, 0x17, false);

                        if (header != null && header.Length > 0x00)
                            entry.ParseStrongEncryptionHeader(header);
                    }

                    if (entry.IsAes())
                    {
                        // Method-99 entries need a 0x9901 record with a 7-byte body; a missing
                        // record gives an empty array, and ParseAesExtra then throws IOException.
                        byte[] aesExtra = this.FindExtraField(extra, 0x9901, false);
                        entry.ParseAesExtra(aesExtra);

                        // A single uJN key object serves the whole reader and is created only when
                        // first needed.
                        if (aesKeys == null)
                            aesKeys = new uJq();
                    }
                }

                /* File comment. */
                if (entryCommentLength > 0x00)
                    entry.SetComment(this.ReadString(entryCommentLength));

                // Stored at its directory index, which OpenEntryStream and DeleteEntries use to
                // address it.
                entries[i] = entry;
            }
        }

        /// <summary>
        /// Gets the zipped object at the given index in the list.
        /// </summary>
        /// <param name="index">The index of the object.</param>
        public EntryHeader GetEntry(int index)
        {
            // An index out of range throws IndexOutOfRangeException, and after Close the null
            // array makes this throw NullReferenceException.
            EntryHeader entry = entries[index];

            return entry;
        }

        protected internal void ReportError(bool recoverable, ArchiveException error, int index)
        {
            // A one-element array lets owner.k change the decision in place; it starts as
            // recoverable and is read back after the call.
            bool[] result = new bool[] { recoverable };

            owner.k(error.cN(), 0x00, index, this.fileName, result);

            bool ignore = result[0x00];

            // The error is thrown only when the element is false after the call; when it is true,
            // the caller goes on to its next check.
            if (ignore == false)
                throw error;
        }
        /// <summary>
        /// Checks the local header at the entry's offset against the central record and returns the
        /// offset where the entry's data begins. Only a DOS time mismatch is reported as
        /// recoverable; every other mismatch is thrown unless owner.k sets the flag to true.
        /// </summary>
        private long ReadLocalHeader(EntryHeader entry, int index)
        {
            long start = entry.GetHeaderOffset();

            input.cc(start);

            if (ReadInt32() != 0x04034B50)
                this.ReportError(false, new ArchiveException(0x65, "Wrong local header signature"), index);

            // Flags are at +6, the method at +8 and the DOS time at +10.
            input.cc(start + 0x06);

            Int32 flags = ReadUInt16();

            if (entry.IsEncrypted() != ((flags & 0x01) == 0x01))
                this.ReportError(false, new ArchiveException(0x65, "Encryption bit mismatch"), index);

            // Compared with GetStoredMethod, so AES entries must carry 99 here as well.
            if (entry.GetStoredMethod() != ReadUInt16())
                this.ReportError(false, new ArchiveException(0x65, "Compression method mismatch"),
                    index);

            long dosTime = ReadInt32();

            // A zero local time skips the check; otherwise it must equal the DOS time taken from
            // the central record.
            if (dosTime != 0x00 && entry.GetDosTime() != dosTime)
                this.ReportError(true, new ArchiveException(0x65, "Dos time mismatch"), index);

            // Name length is at +26 and extra length at +28. Data starts after the 30-byte fixed
            // part, the name and the local extra field, whose length may differ from the central
            // one; offset 1000 with an 8-byte name and 20 extra bytes gives 1058.
            input.cc(start + 0x1A);

            Int32 nameLength = ReadUInt16();
            Int32 extraLength = ReadUInt16();
            long dataStart = start + 0x1E + nameLength + extraLength;

            long uncompressedSize = 0x00;
            long compressedSize = 0x00;

            // When bit 3 is set, the CRC and sizes follow the data, so no local values are
            // compared.
            if ((flags & 0x08) == 0x08)
            {
                return dataStart;
            }
            else
            {
                // CRC is at +14, compressed size at +18 and uncompressed size at +22, the opposite
                // order of the Zip64 record.
                input.cc(start + 0x0E);

                if (entry.GetCrc() != (ReadInt32() & 0xFFFFFFFFL))
                    this.ReportError(false, new ArchiveException(0x65, "CRC mismatch"), index);

                long storedCompressed = ReadInt32() & 0xFFFFFFFFL;
                long storedUncompressed = ReadInt32() & 0xFFFFFFFFL;

                if (storedCompressed != 0xFFFFFFFFL)
                    compressedSize = storedCompressed;

                if (storedUncompressed != 0xFFFFFFFFL)
                    uncompressedSize = storedUncompressed;

                // If either size is marked, both are taken from the local Zip64 record, which
                // ParseLocalZip64Extra requires to hold both.
                if (storedCompressed == 0xFFFFFFFFL || storedUncompressed == 0xFFFFFFFFL)
                {
                    /* Skip file name and fetch zip64 extra fields from local header. */
                    input.cc(start + 0x1E + nameLength);

                    byte[] extra = new byte[extraLength];

                    for (int i = 0x00; i < extraLength; i++)
                        extra[i] = input.ou();

                    EntryHeader zip64 = this.ParseLocalZip64Extra(extra);
                    compressedSize = zip64.GetCompressedSize();
                    uncompressedSize = zip64.GetUncompressedSize();
                }

                // Both sides hold their 64-bit values by now, so large entries compare correctly.
                if (uncompressedSize != entry.GetUncompressedSize())
                    this.ReportError(false, new ArchiveException(0x65,
                        "Decompressed size mismatch in local header"), index);

                if (compressedSize != entry.GetCompressedSize())
                    this.ReportError(false, new ArchiveException(0x65,
                        "Ccompressed size mismatch in local header"), index);

                return dataStart;
            }
        }

        /// <summary>
        /// Writes the low length bytes of value, least significant first; -1L with length 4 writes
        /// four 0xFF bytes, the 0xFFFFFFFF marker.
        /// </summary>
        private void WriteLittleEndian(ConfigSource target, long value, int length)
        {
            for (int i = 0x00; i < length; i++)
                target.Ne((int)(byte)(value >> (0x08 * i)));
        }

        /// <summary>
        /// Copies count bytes in chunks of up to 2000; a negative count copies until a read returns
        /// fewer bytes than asked. Any short read ends the loop, and a count of 4500 goes as 2000,
        /// 2000 and 500. With a non-null archive, each chunk is preceded by a GetGuiAvailable test
        /// that stops copying when true, then by archive.WaitFor(0).
        /// </summary>
        private void CopyBytes(uaN source, ConfigSource target, long count, ZipArchive archive)
        {
            if (copyBuffer == null)
                copyBuffer = new byte[0x07D0];

            long remaining = count;

            while (remaining != 0x00)
            {
                if (archive != null)
                {
                    if (archive.GetGuiAvailable())
                        break;

                    archive.WaitFor(0x00);
                }

                // remaining of -1 or less means copy to the end, so full chunks are requested.
                int size = (remaining > 0x07D0 || remaining <= -1L) ? 0x07D0 : (int)remaining;
                int read = source.I(copyBuffer, 0x00, size);

                target.Y(copyBuffer, 0x00, read);
                remaining = (read == size) ? (remaining - size) : (0x00);
            }
        }

        /// <summary>
        /// Writes the archive to a temporary file without the entries flagged in remove (one flag
        /// per index), then replaces the original and re-reads it. Local data is copied first, then
        /// the central directory with new offsets, then the end records with new counts and sizes.
        /// It relies on local records lying back to back from offset 0 in directory order, with the
        /// trailer laid out as the fixed-size copies below expect; archive must not be null.
        /// </summary>
        public void DeleteEntries(bool[] remove, ZipArchive archive)
        {
            if (input.cG() == false)
                throw new IOException("Delete is not currently supported for " +
                    "in-memory archives.");

            PathInfo tempFile = PathInfo.Na("ipwz", "tmp");

            ConfigSource output = new ConfigSource(tempFile);

            input.cc(0x00);

            // newOffsets[i] is where a kept entry lands: the total length of the kept entries
            // before it. With kept lengths 100 and 250 around a removed entry, the second lands at
            // 100.
            long[] newOffsets = new long[entries.Length];
            long dataLength = 0x00;
            Int32 keptCount = 0x00;
            long entryLength = 0x00;

            for (int i = 0x00; i < entries.Length; i++)
            {
                // An entry's length runs to the next entry's header, or to the central directory
                // for the last one, so it includes header, data and any trailing descriptor.
                if (i == entries.Length - 0x01)
                    entryLength = centralDirectoryOffset - entries[i].GetHeaderOffset();
                else
                    entryLength = entries[i + 0x01].GetHeaderOffset() - entries[i].GetHeaderOffset();

                if (remove[i] == false)
                {
                    keptCount++;

                    CopyBytes(input, output, entryLength, archive);

                    // A cancel during copying stops here, after output.NZ and tempFile.co, before
                    // the original file is touched.
                    if (archive.GetGuiAvailable())
                    {
                        output.NZ();
                        tempFile.co();
                        return;
                    }

                    newOffsets[i] = dataLength;

                    dataLength += entryLength;
                    continue;
                }

                long skip;

                // Skips go in pieces of at most 1,000,000,000 so each fits cN's int argument;
                // 2,500,000,000 becomes two full pieces and 500,000,000.
                for (skip = entryLength; skip > 0x3B9ACA00L; skip -= 0x3B9ACA00L)
                    input.cN(0x3B9ACA00);

                input.cN((int)skip);
            }

            // The second pass reads central records from where the first pass stopped, which is
            // the central directory when the layout precondition holds.
            long directoryLength = 0x00;

            for (Int32 i = 0x00; i < entries.Length; i++)
            {
                long headerStart = input.cx();

                /* File name length. */
                input.cc(headerStart + 0x1C);
                // Name length (+28), comment length (+32) and extra length (+30) are read out of
                // order, then the sizes at +20 and +24, before returning to headerStart to copy.
                Int32 nameLength = ReadUInt16();

                /* File comment length. */ 
                input.cc(headerStart + 0x20);
                Int32 commentLength = ReadUInt16();

                /* Extra field length. */
                input.cc(headerStart + 0x1E);
                Int32 extraLength = ReadUInt16();

                /* Stored compressed and uncompressed sizes. */
                input.cc(headerStart + 0x14);
                long storedCompressed = ReadInt32() & 0xFFFFFFFFL;
                long storedUncompressed = ReadInt32() & 0xFFFFFFFFL;

                input.cc(headerStart);

                // A removed record is skipped whole: 46 fixed bytes plus its three variable parts.
                if (remove[i] == true)
                {
                    input.cN(0x2E);
                    input.cN(nameLength + commentLength + extraLength);
                }
                else
                {
                    // zip64Length adds 8 bytes for each value that needs 64 bits or was already
                    // marked, plus 4 for the record header; a marked compressed size and a large
                    // new offset give 8 + 8 + 4 = 20.
                    Int32 zip64Length = 0x00;

                    if (entries[i].GetCompressedSize() > Limits.u || storedCompressed == 0xFFFFFFFFL)
                        zip64Length += 0x08;

                    if (entries[i].GetUncompressedSize() > Limits.u || storedUncompressed == 0xFFFFFFFFL)
                        zip64Length += 0x08;

                    if (newOffsets[i] > Limits.u)
                        zip64Length += 0x08;

                    if (zip64Length > 0x00)
                        zip64Length += 0x04;

                    // The first 30 bytes are copied unchanged, including the 32-bit sizes with
                    // their markers, and a new extra length replaces the old one.
                    CopyBytes(input, output, 0x1E, null);

                    WriteLittleEndian(output, zip64Length + entries[i].GetExtraField().Length, 0x02);

                    input.cN(0x02);
                    // Comment length, disk number, and internal and external attributes (10 bytes)
                    // are copied, then the new header offset is written in place of the old one.
                    CopyBytes(input, output, 0x0A, null);

                    if (newOffsets[i] > Limits.u)
                        WriteLittleEndian(output, -1L, 0x04);
                    else
                        WriteLittleEndian(output, newOffsets[i], 0x04);

                    input.cN(0x04);
                    CopyBytes(input, output, nameLength, null);

                    // The new Zip64 record has ID 1 and lists values in the order ApplyZip64Extra
                    // reads them: uncompressed, compressed, offset.
                    if (zip64Length > 0x00)
                    {
                        WriteLittleEndian(output, 0x01, 0x02);
                        WriteLittleEndian(output, zip64Length - 0x04, 0x02);

                        if (entries[i].GetUncompressedSize() > Limits.u || storedUncompressed == 0xFFFFFFFFL)
                            WriteLittleEndian(output, entries[i].GetUncompressedSize(), 0x08);

                        if (entries[i].GetCompressedSize() > Limits.u || storedCompressed == 0xFFFFFFFFL)
                            WriteLittleEndian(output, entries[i].GetCompressedSize(), 0x08);

                        if (newOffsets[i] > Limits.u)
                            WriteLittleEndian(output, newOffsets[i], 0x08);
                    }

                    // The stored extra field lost its Zip64 record at load time, so it follows the
                    // new one without duplication, and the old extra bytes are passed over.
                    output.Ne(entries[i].GetExtraField());

                    input.cN(extraLength);
                    CopyBytes(input, output, commentLength, null);

                    // Must equal the bytes written for this record exactly, because the sum
                    // becomes the directory size in the end records.
                    directoryLength += (0x2E + nameLength + commentLength + entries[i].GetExtraField().Length + zip64Length);
                }
            }

            // The Zip64 end record is expected right after the directory. Its first 24 bytes are
            // copied, both entry counts, the directory size and the directory offset are written,
            // and the old 32 bytes are passed over. In the locator, the signature and disk number
            // are copied and the record offset becomes dataLength + directoryLength.
            if (isZip64)
            {
                CopyBytes(input, output, 0x18, null);
                WriteLittleEndian(output, keptCount, 0x08);
                WriteLittleEndian(output, keptCount, 0x08);
                WriteLittleEndian(output, directoryLength, 0x08);
                WriteLittleEndian(output, dataLength, 0x08);
                input.cN(0x20);

                CopyBytes(input, output, 0x08, null);
                WriteLittleEndian(output, dataLength + directoryLength, 0x08);

                input.cN(0x08);

                CopyBytes(input, output, 0x04, null);
            }

            // In the classic end record, the signature and disk numbers are copied, and both
            // counts, the size and the offset replace the old 12 bytes. The comment length and
            // comment are then copied to the end with count -1.
            CopyBytes(input, output, 0x08, null);

            int count = keptCount;

            // Counts above 0xFFFE are written as the 0xFFFF marker, so 70,000 kept entries give
            // 0xFFFF.
            if (count > 0xFFFE)
                count = 0xFFFF;

            for (int i = 0x00; i < 0x02; i++)
                WriteLittleEndian(output, count, 0x02);

            WriteLittleEndian(output, directoryLength, 0x04);
            // In Zip64 mode the offset field holds 0xFFFFFFFF, so readers take the offset from the
            // Zip64 record.
            if (isZip64)
                WriteLittleEndian(output, -1L, 0x04);
            else
                WriteLittleEndian(output, dataLength, 0x04);

            input.cN(0x0C);

            CopyBytes(input, output, -1L, null);

            output.NZ();
            input.oq();

            // GetAttributeString picks how the temp file replaces the original. When it is true
            // the file is copied over the original and the temp file deleted. When it is false,
            // target.co() must return true before source.Nb(target) runs; otherwise an IOException
            // is thrown.
            bool copy = archive.GetAttributeString();

            PathInfo target = new PathInfo(this.fileName);

            if (!(copy ? true : target.co()))
                throw new IOException("Unable to overwrite file " + this.fileName + ".");

            ReplaceFile(tempFile, target, copy);
            // The new file is reopened and parsed again, so entries, indices and offsets now
            // describe the new layout.
            input = new uaN(target, "r");

            ReadCentralDirectory();
        }

        private void ReplaceFile(PathInfo source, PathInfo target, bool copy)
        {
            if (copy)
            {
                System.IO.File.Copy(source.cH(), target.cH(), true);
                System.IO.File.Delete(source.cH());
            }
            else
                source.Nb(target);
        }
        /// <summary>
        /// Validates the local header, then wraps the entry's bytes in uaW using the data start and
        /// compressed size. Encrypted entries get a decryption layer, and a decompression or CRC
        /// layer goes on top. Unknown methods throw ArchiveException 0xC7.
        /// </summary>
        public ArchiveStream OpenEntryStream(Int32 index)
        {
            if (entries == null)
                throw new ArchiveException(0xC7, "Zip file has closed");

            EntryHeader entry = this.GetEntry(index);

            /* Calculate the absolute start point of compressed data. */
            long dataStart = this.ReadLocalHeader(entry, index);

            // For AES entries this is the method from the AES record, not 99.
            Int32 method = entry.GetCompressionMethod();

            ArchiveStream stream = new uaW(input, dataStart, entry.GetCompressedSize());

            if (entry.IsEncrypted())
            {
                if (password.Length == 0x00)
                    throw new ArchiveException(0x69, "A password is required, but was not " +
                        "supplied.");

                // AES type 2 is tried first, then strong encryption with a known strength;
                // anything else uses the legacy cipher, which checks the password against the CRC
                // and DOS time.
                if (entry.IsAes())
                    stream = new uJN(stream, password,
                         entry.GetAesStrength(),
                         entry.GetCompressedSize(), aesKeys);
                else if (entry.IsStrongAes())
                    stream = new ukt(stream, password, entry.GetCompressedSize());
                else
                    stream = new ZipCryptoStream(stream, password,
                         entry.GetCrc(),
                         entry.GetDosTime());
            }

            // CRC checking is off only for AES entries whose record reported version 2; every
            // other entry is checked against its stored CRC.
            bool checkCrc = !entry.IsAesVersion2();

            switch (method)
            {
                // Method 0 needs no decoder, so CrcCheckStream wraps the stream directly; methods
                // 8, 9, 98 and 12 each get their own decoder.
                case 0x00:
                    return new CrcCheckStream(stream, (Int32)(entry.GetCrc() & 0xFFFFFFFFL), checkCrc);
                case 0x08:
                    return new StreamFooterBase(stream, new ukq(), 0x1000,
                        (Int32)(entry.GetCrc() & 0xFFFFFFFFL), checkCrc);
                case 0x09:
                    return new StreamFooterBase(stream, new uku(), 0x1000,
                        (Int32)(entry.GetCrc() & 0xFFFFFFFFL), checkCrc);
                case 0x62:
                    return new StreamFooterBase(stream, new ukW(entry.GetCompressedSize()), 0x1000,
                        (Int32)(entry.GetCrc() & 0xFFFFFFFFL), checkCrc);
                case 0x0C:
                    return new ukk(stream, new ukN(), 0x1000,
                        (Int32)(entry.GetCrc() & 0xFFFFFFFFL), checkCrc);
                default:
                    throw new ArchiveException(0xC7, "Unsupported compression method");
            }
        }

        /// <summary>
        /// Closes an open filestream.
        /// </summary>
        public virtual void Close()
        {
            // Suspend has already called input.oq, so it is not called again; the null entries
            // then make OpenEntryStream throw "Zip file has closed".
            if (!suspended)
                input.oq();

            entries = null;
        }

        /// <summary>
        /// Calls input.oq until Resume; for file-backed input (cG true), saves PathInfo.ck() so
        /// Resume and HasChanged can tell whether the file changed in the meantime.
        /// </summary>
        public void Suspend()
        {
            input.oq();

            suspended = true;

            if (input.cG() == false)
                return;

            lastModified = new PathInfo(this.fileName).ck();
        }

        /// <summary>
        /// Ends a suspension without reopening; when not suspended, input.oq is called instead, and
        /// lastModified resets to 0 either way.
        /// </summary>
        public void CancelSuspend()
        {
            if (suspended)
                suspended = false;
            else
                input.oq();

            lastModified = 0L;
        }

        /// <summary>
        /// Only file-backed readers resume; for others it returns at once and suspended stays true.
        /// A new uaN is opened on the path, and the directory is re-read only when ck() differs
        /// from the saved value. An IOException there calls input.oq and propagates.
        /// </summary>
        public void Resume()
        {
            if (input.cG() == false)
                return;

            suspended = false;

            PathInfo file = new PathInfo(this.fileName);

            input = new uaN(file, "r");

            if (lastModified != new PathInfo(this.fileName).ck())
            {
                entries = null;

                try
                {
                    ReadCentralDirectory();
                }
                catch (IOException ex)
                {
                    input.oq();
                    throw ex;
                }
            }
        }
        public bool HasChanged()
        {
            // In-memory input never reports a change; after CancelSuspend the saved value is 0, so
            // a file-backed reader reports a change unless ck() returns 0.
            if (input.cG() == false)
                return false;
            else
                return (lastModified != new PathInfo(this.fileName).ck());
        }
        /// <summary>
        /// The largest 32-bit unsigned value; the path constructor sets isZip64 for files longer
        /// than this.
        /// </summary>
        internal static long SizeLimit = 0xFFFFFFFFL;

        #endregion Specification implementation
    }

    #endregion zip object list enumeration
   
    #endregion zip object definitions and enumerators
}
