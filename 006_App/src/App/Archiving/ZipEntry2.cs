/*
 * Holds the metadata of one ZIP entry as read from a central directory header, with getters and
 * setters plus a few derived views. The encryption state combines isEncrypted, aesMode and
 * aesStrength: mode 2 comes from SetUsesAes or SetAesStrength, mode 1 from ParseWinZipAesHeader,
 * and 0 means none, and together they decide which Get...Aes predicate holds. Timestamps are kept
 * either as a packed DOS time or as lastModifiedTicks, and a nonzero dosTime takes precedence. It
 * also reads and appends the AES extra-data record, whose 7-byte body ParseAesExtraData expects in
 * the layout AppendAesExtraData writes.
 */
namespace App.Archiving {
    using System;

    sealed class ZipEntry2  {
        private string fileName;                // entry name
        private string passwordEncoding = "";   // charset used to encode the password
        private string password = "";           // password text
        private int aesStrength = 0;            // crypto mode
        private int externalAttributes = 0;     // external file attributes
        /// <summary>
        /// 0 means no AES; 2 is set by SetUsesAes and SetAesStrength, and 1 only by
        /// ParseWinZipAesHeader. GetUsesAes tests for 2 and GetUsesLegacyAes tests for 1.
        /// </summary>
        private int aesMode = 0;                // aes mode
        private int compressionMethod = 8;      // compression method
        private int versionMadeBy = 4;          // version made by
        private int diskNumber = 0;             // disk number
        private long crc = -1;                  // crc-32 of uncompressed data
        private long uncompressedSize = -1;     // uncompressed size in zip file
        private long compressedSize = -1;       // compressed size in zip file
        private bool isEncrypted = false;       // encrypted
        private bool isDirectory = false;       // entry is a directory
        private bool isStreamed = false;        // entry is streamed
        private bool isUtf8Name = false;        // filename and comment are UTF-8
        private long lastModifiedTicks = 0;     // time represented in 100ns unit
        /// <summary>
        /// Zero means unset: GetDosTime then derives the value from lastModifiedTicks, and
        /// GetLastModifiedTicks returns the stored ticks unchanged.
        /// </summary>
        private int dosTime = 0;                // dos time
        private int generalPurposeFlags = -1;   // value specified at init
        private int extractVersion = 20;        // version needed to extract
        private bool useZip64 = false;          // zip64 is in effect for this entry
        private byte[] extraData = new byte[0]; // any extra data for entry
        private byte[] rawBytes = null;         // raw bytes attached to the entry
        private string comment = "";            // entry comment
        public long LocalHeaderOffset = -1;     // position of local header in source
        private int entryIndex = -1;            // entry ordinal value in central directory
        private int aesVersion = 0;             // AES version recorded in extra data

        public ZipEntry2 (string name) {
            this.fileName = name;
        }

        public bool GetUseZip64 ()
        {
            bool _retval_ = useZip64;
            return _retval_;
        }

        public void SetUseZip64 (bool value)
        {
            useZip64 = value;
        }

        public string GetFileName ()
        {
            string _retval_ = this.fileName;
            return _retval_;
        }

        public int GetCompressionMethod ()
        {
            int _retval_ = this.compressionMethod;
            return (_retval_);
        }

        public void SetCompressionMethod (int value)
        {
            this.compressionMethod = value;
        }

        public int GetVersionMadeBy ()
        {
            int _retval_ = this.versionMadeBy;
            return _retval_;
        }

        public void SetVersionMadeBy (int value)
        {
            this.versionMadeBy = value;
        }

        /// <summary>
        /// Returns 99 whenever aesMode is 2, so the local-header comparison in ZipFile sees the AES
        /// marker while compressionMethod keeps the real method taken from the AES extra data.
        /// </summary>
        public int GetEffectiveCompressionMethod ()
        {
            int _retval_ = this.GetUsesAes() ? 99 : this.compressionMethod;
            return _retval_;
        }

        public long GetCrc ()
        {
            long _retval_ = this.crc;
            return _retval_;
        }

        public void SetCrc (long value)
        {
            this.crc = value;
        }

        public bool GetIsUtf8Name ()
        {
            bool _retval_ = this.isUtf8Name;
            return _retval_;
        }

        public void SetIsUtf8Name (bool value)
        {
            this.isUtf8Name = value;
        }

        public long GetUncompressedSize ()
        {
            long _retval_ = this.uncompressedSize;
            return _retval_;
        }

        public void SetUncompressedSize (long value)
        {
            this.uncompressedSize = value;
        }

        public long GetCompressedSize ()
        {
            long _retval_ = this.compressedSize;
            return _retval_;
        }

        public void SetCompressedSize (long value)
        {
            this.compressedSize = value;
        }

        public bool GetIsEncrypted ()
        {
            bool _retval_ = this.isEncrypted;
            return _retval_;
        }

        public void SetIsEncrypted (bool value)
        {
            this.isEncrypted = value;
        }

        public bool GetUsesAes ()
        {
            bool _retval_ = this.aesMode == 2;
            return _retval_;
        }

        public bool GetUsesAesVersion2 ()
        {
            bool _retval_ = this.aesMode == 2 && this.aesVersion == 2;
            return _retval_;
        }

        public bool GetUsesTraditionalEncryption ()
        {
            // Encrypted entries in mode 1 are not counted as traditional here, even though
            // GetUsesAes is false for them.
            bool _retval_ = this.isEncrypted && (this.aesMode == 0);
            return _retval_;
        }

        public void SetUsesAes (bool value)
        {
            this.aesMode = value ? 2 : 0;
        }

        public bool GetUsesAnyAes ()
        {
            bool _retval_ = this.GetUsesAes() || this.GetUsesLegacyAes();
            return _retval_;
        }

        public bool GetUsesLegacyAes ()
        {
            bool _retval_ = this.aesMode == 1 && 
                (this.aesStrength == 1 || this.aesStrength == 2 || this.aesStrength == 3);
            return _retval_;
        }

        /// <summary>
        /// Always switches to mode 2, even for an unknown strength; values other than 1, 2 or 3
        /// leave the previous aesStrength untouched.
        /// </summary>
        public void SetAesStrength (int value)
        {
            this.aesMode = 2;
            if (value == 1)
                this.aesStrength = 1;
            else if (value == 2)
                this.aesStrength = 2;
            else if (value == 3)
                this.aesStrength = 3;
        }

        public int GetAesStrength ()
        {
            int _retval_ = this.aesStrength;
            return _retval_;
        }

        public bool GetIsDirectory ()
        {
            bool _retval_ = this.isDirectory;
            return _retval_;
        }

        public void SetIsDirectory (bool value)
        {
            this.isDirectory = value;
        }

        public byte[] GetRawBytes ()
        {
            byte[] _retval_ = this.rawBytes;
            return _retval_;
        }

        public void SetRawBytes (byte[] value)
        {
            this.rawBytes = value;
        }

        public void SetPassword (string value)
        {
            this.passwordEncoding = value;
        }

        public void SetPasswordSource (string value)
        {
            this.password = value;
        }

        /// <summary>
        /// An empty password gives an empty array. Otherwise an empty passwordEncoding selects
        /// StringUtil2.js, and any other value is passed to StringUtil2.jY with the password.
        /// </summary>
        public byte[] ComputePasswordBytes ()
        {
            byte[] _retval_;
            if (this.password.Equals(""))
                _retval_ = new byte[0];
            else if (this.passwordEncoding.Equals(""))
                _retval_ = StringUtil2.js(this.password);
            else
                _retval_ = StringUtil2.jY(this.password, this.passwordEncoding);
            return _retval_;
        }

        public void SetGeneralPurposeFlags (int value)
        {
            this.generalPurposeFlags = value;
        }

        public int GetGeneralPurposeFlags ()
        {
            int _retval_ = this.generalPurposeFlags;
            return _retval_;
        }

        public byte[] GetExtraData ()
        {
            byte[] _retval_ = this.extraData;
            return _retval_;
        }

        public void SetExtraData (byte[] value)
        {
            this.extraData = value;
        }

        public void SetEntryIndex (int value)
        {
            this.entryIndex = value;
        }

        public long GetLocalHeaderOffset ()
        {
            long _retval_ = this.LocalHeaderOffset;
            return _retval_;            
        }

        /// <summary>
        /// Any offset above ZipLimits.m turns Zip64 on for the entry; smaller values never turn it
        /// back off.
        /// </summary>
        public void SetLocalHeaderOffset (long value)
        {
            this.LocalHeaderOffset = value;
            if (this.LocalHeaderOffset > ZipLimits.m)
                this.SetUseZip64(true);
        }

        public int GetExternalAttributes ()
        {
            int _retval_ = this.externalAttributes;
            return _retval_;
        }

        public void SetExternalAttributes (int value)
        {
            this.externalAttributes = value;
        }

        public bool GetIsStreamed ()
        {
            bool _retval_ = this.isStreamed;
            return _retval_;
        }

        public void SetIsStreamed (bool value)
        {
            this.isStreamed = value;
        }

        public string GetComment ()
        {
            string _retval_ = this.comment;
            return _retval_;
        }

        public void SetComment (string value)
        {
            this.comment = value;
        }

        /// <summary>
        /// Zip64 entries report 45 regardless of SetExtractVersion; otherwise the stored value, 20
        /// by default, is returned.
        /// </summary>
        public int GetEffectiveExtractVersion ()
        {
            int _retval_ = this.useZip64 ? 45 : this.extractVersion;
            return _retval_;            
        }

        public void SetExtractVersion (int value)
        {
            this.extractVersion = value;
        }

        public void SetDiskNumber (int value)
        {
            this.diskNumber = value;
        }

        /// <summary>
        /// Expects exactly 7 bytes: a 16-bit version at offset 0 (only 1 or 2 accepted), the
        /// strength at byte 4 and the real compression method at bytes 5–6. This matches what
        /// AppendAesExtraData writes after its 4-byte tag and size. Bytes 2–3 are not read.
        /// </summary>
        public void ParseAesExtraData (byte[] data)
        {
            if (data.Length != 7)
                throw new System.IO.IOException("AES: " +
                  "Unrecognized format for extra data.");

            this.aesVersion = ZipFile.ReadLeUInt16(data, 0);
            if (this.aesVersion != 1
               && this.aesVersion != 2)
                throw new System.IO.IOException("AES: Unknown specification. " +
                  "[" + this.aesVersion + "]");

            this.aesStrength = data[4];
            this.SetCompressionMethod(ZipFile.ReadLeUInt16(data, 5));
        }

        /// <summary>
        /// Only tag 2 is handled; sz is compared with each algorithm ID in turn, and the one it
        /// equals decides the strength.
        /// </summary>
        public void ParseWinZipAesHeader (byte[] data)
        {
            int tag = ZipFile.ReadLeUInt16(data, 0);
            int  sz = ZipFile.ReadLeUInt16(data, 2);
            int bits = ZipFile.ReadLeUInt16(data, 4);
            int mark = ZipFile.ReadLeUInt16(data, 6);

            if (tag == 2)
            {
                // Mode 1 is set for tag 2 even when sz matches none of the IDs. In that case
                // aesStrength keeps its earlier value, and GetUsesLegacyAes stays false unless
                // that value is 1–3.
                this.aesMode = 1;

                if (sz == 0x660E)
                    this.aesStrength = 1;
                else if (sz == 0x660F)
                    this.aesStrength = 2;
                else if (sz == 0x6610)
                    this.aesStrength = 3;

                return;
            }
        }

        /// <summary>
        /// Builds an 11-byte record: tag 0x9901 low byte first, size 7, version 2, two vendor
        /// bytes, the strength, then the method low byte and high byte. It is appended after the
        /// existing extra data by allocating a new array. Calling this twice adds two records.
        /// </summary>
        public void AppendAesExtraData ()
        {
            byte[] mark = new byte[11];
            mark[0] = 1; // Tag
            mark[1] = (byte)0x99; // Tag continued
            mark[2] = (byte)7; // Data size
            mark[3] = (byte)0; // Data size continued
            mark[4] = (byte)2; // Version
            mark[5] = (byte)0; // Version continued
            mark[6] = (byte)('A'); // Aes vendor ID
            mark[7] = (byte)('E'); // Aes vendor ID continued
            mark[8] = (byte)this.aesStrength;
            mark[9] = (byte)(this.compressionMethod & 0xFF);
            mark[10] = (byte)(this.compressionMethod >> 8 & 0xFF);

            byte[] tmp = new byte[this.extraData.Length + 11];
            Clock.A(this.extraData, 0, tmp, 0, this.extraData.Length);
            Clock.A(mark, 0, tmp, this.extraData.Length, 11);

            this.extraData = tmp;
        }

        public int GetDosTime ()
        {
            // A stored DOS time wins; the ticks are only converted when dosTime is 0.
            if (this.dosTime != 0)
                return this.dosTime;

            System.DateTime dotNetDT = new System.DateTime(
                FileTimeConverter.jn(this.lastModifiedTicks));

            // Years before 1980 cannot be packed, so 0 is returned, which callers of this class
            // treat as unset.
            if (dotNetDT.Year < 1980)
                return 0;

            // Packs year−1980 into bits 25–31, month into 21–24, day 16–20, hour 11–15, minute
            // 5–10 and seconds/2 into 0–4. For 2000-06-15 10:30:20 this gives 20<<25 | 6<<21 |
            // 15<<16 | 10<<11 | 30<<5 | 10, and an odd second count loses one second.
            return ((dotNetDT.Year - 1980 & 0x7f) << 25
                | dotNetDT.Month << 21
                | dotNetDT.Day << 16
                | dotNetDT.Hour << 11
                | dotNetDT.Minute << 5
                | dotNetDT.Second >> 1);
        }

        public void SetLastModified (long value)
        {
            // Clearing dosTime makes later GetDosTime and GetLastModifiedTicks calls work from the
            // new ticks.
            this.dosTime = 0;
            this.lastModifiedTicks = value;
        }

        public void SetDosTime (int value)
        {
            this.dosTime = value;
        }

        public long GetLastModifiedTicks()
        {
            if (this.dosTime == 0)
                return this.lastModifiedTicks;
            return (this.ConvertDosTimeToTicks(this.dosTime));
        }

        /// <summary>
        /// Inverse of the packing in GetDosTime: the seconds field is doubled back, so 10 in bits
        /// 0–4 gives 20 seconds. Fields that form no valid date, such as month 0, make the DateTime
        /// constructor throw, and the stored lastModifiedTicks are returned instead.
        /// </summary>
        public long ConvertDosTimeToTicks (int value)
        {
            int sec = 2 * (int)((value & 0x1f));
            int min = (int)((value >> 5) & 0x3f);
            int hrs = (int)((value >> 11) & 0x1f);
            int day = (int)((value >> 16) & 0x1f);
            int mon = (int)((value >> 21) & 0x0f);
            int yrs = (int)((value >> 25) & 0x7f) + 1980; // since 1980

            try {
                System.DateTime dotNetDT = 
                    new System.DateTime(yrs, mon, day, hrs, min, sec);
                return FileTimeConverter.jp(dotNetDT.Ticks);
            } catch (Exception) {
                return this.lastModifiedTicks;
            }
        }
    }
}
