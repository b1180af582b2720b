/*
 * Holds one ZIP entry's settings and converts between stored fields and the values written to
 * headers. Most state sits in a CrcCheckStream.ZipLocalHeader value, and the accessors pair with
 * header fields of different names, so trace through the accessors rather than reading header
 * fields directly. Encryption is a mode (0 as IsUsedUnencrypted tests, 1 from ParseCentralExtra, 2
 * for AES) plus a strength of 1 to 3. ParseAesExtraData reads the AES extra data and
 * BuildAesExtraData writes it. Modification time is either a packed DOS time or lastWriteTime, and
 * a nonzero dosTime wins. HashHelper holds integer codes and two small library wrappers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace SyleNia
{
    internal sealed class IZipEntry
    {
        /// <summary>
        /// No compression.
        /// </summary>
        public const int OptionK0 = 0;

        /// <summary>
        /// Uses the deflate algorithm.
        /// </summary>
        public const int OptionA8 = 8;

        public const int OptionV9 = 9;

        public const int OptionI98 = 98;

        public const int OptionO12 = 12;

        /// <summary>
        /// The method reported for AES encrypted entries.
        /// </summary>
        public const int OptionJ99 = 99;

        public const int OptionB1 = 1;

        public const int OptionL2 = 2;

        public const int OptionE4 = 4;

        public const int OptionW16 = 16;

        public const int OptionQ32 = 32;

        public const int OptionM32 = 32;

        /// <summary>
        /// Same -1 the constructor stores for disk start, external attributes, compressed size and
        /// the three tick fields.
        /// </summary>
        public const int OptionN = -1;

        public const int OptionY10 = 10;

        /// <summary>
        /// The constructor's default extract version, which GetExtractVersion reports until
        /// SetExtractVersion changes it or the 45 case applies.
        /// </summary>
        public const int OptionC20 = 20;

        /// <summary>
        /// GetExtractVersion returns this instead of the stored version whenever the flag behind
        /// GetEncryptionEnabled is set, and SetCompressedSize sets that flag for sizes above
        /// ZipConstants.Zip64Limit.
        /// </summary>
        public const int OptionU45 = 45;

        public const int OptionR1 = 1;

        public const int OptionT2 = 2;

        public const int OptionS3 = 3;

        public const int OptionX0 = 0;

        public const int OptionH1 = 1;

        public const int OptionF2 = 2;

        public const int OptionG1 = 1;

        public const int OptionD2 = 2;

        /// <summary>
        /// Second input of DeriveSaltedKey in GetDerivedKey; when it is empty, the unsalted
        /// DeriveKey is used instead.
        /// </summary>
        private string password;

        private string fileName;

        private string passphrase;

        /// <summary>
        /// SetAesMode and SetAesKeyStrength write 2 or 0, ParseCentralExtra writes 1; IsAesMode,
        /// IsLegacyEncrypted and IsUsedUnencrypted read it.
        /// </summary>
        private int encryptionMode;

        private int flags;

        private long modifiedTicks;

        private long createdTicks;

        private long accessedTicks;

        private bool isLocked;

        private bool isUsed;

        private bool hasExtraData;

        /// <summary>
        /// Not plain DateTime ticks: GetDosTime passes it through AttributeConverter.ToTicks, and
        /// SetLastWriteTimeNow stores AttributeConverter.FromTicks of the current ticks.
        /// </summary>
        private long lastWriteTime;

        /// <summary>
        /// The time in DOS format or 0.
        /// </summary>
        private int dosTime;

        private int externalAttributes;

        private string comment;

        /// <summary>
        /// Writing this public field directly skips the Zip64Limit check that SetCompressedSize
        /// makes.
        /// </summary>
        public long CompressedSize;

        /// <summary>
        /// Written only by ParseAesExtraData, which stores the value before checking it, so after a
        /// rejected block it keeps the rejected number.
        /// </summary>
        private int aesVersion;

        /// <summary>
        /// Accessors map to fields of this value by position, not by name; GetCompressionMethod
        /// uses UncompressedSize, and GetGeneralFlags uses CompressedSize.
        /// </summary>
        private CrcCheckStream.ZipLocalHeader header;

        #region Constructors
        /// <summary>
        /// Defaults: compression method 8, version needed 4, extract version 20, strength 0, no
        /// encryption, an empty payload, and null extra data.
        /// </summary>
        public IZipEntry(string fileName)
        {
            password = "";
            passphrase = "";
            int big = 0;
            header.VersionNeeded = big;
            int big2 = 0;
            header.CompressedSize = big2;
            encryptionMode = 0;
            int big3 = 8;
            header.UncompressedSize = big3;
            int big4 = 4;
            header.NameLength = big4;
            flags = 0;
            modifiedTicks = -1L;
            createdTicks = -1L;
            accessedTicks = -1L;
            isLocked = false;
            isUsed = false;
            hasExtraData = false;
            bool big5 = false;
            header.IsEncrypted = big5;
            lastWriteTime = 0L;
            dosTime = 0;
            externalAttributes = -1;
            int big6 = 20;
            header.ExtraLength = big6;
            bool big7 = false;
            header.HasDataDescriptor = big7;
            byte[] array = new byte[0];
            header.nameBytes = array;
            header.extraBytes = null;
            comment = "";
            CompressedSize = -1L;
            int big8 = -1;
            header.CompressionMethod = big8;
            aesVersion = 0;
            this.fileName = fileName;
        }
        #endregion

        #region Public Methods
        public bool GetEncryptionEnabled()
        {
            return header.HasDataDescriptor;
        }

        public void SetEncryptionEnabled(bool value)
        {
            header.HasDataDescriptor = value;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public void SetFileName(string value)
        {
            fileName = value;
        }

        public int GetCompressionMethod()
        {
            return header.UncompressedSize;
        }

        public void SetCompressionMethod(int value)
        {
            header.UncompressedSize = value;
        }

        public int GetVersionNeeded()
        {
            return header.NameLength;
        }

        public void SetVersionNeeded(int value)
        {
            header.NameLength = value;
        }

        /// <summary>
        /// Value for the header's method slot: AES entries report 99 (OptionJ99), while the real
        /// method stays in the header and goes into the extra block that BuildAesExtraData builds.
        /// </summary>
        public int GetEncodedMethod()
        {
            int result;
            if (IsAesMode())
            {
                result = 99;
            }
            else
            {
                result = header.UncompressedSize;
            }
            return result;
        }

        public long GetModifiedTicks()
        {
            return modifiedTicks;
        }

        public void SetModifiedTicks(long value)
        {
            modifiedTicks = value;
        }

        public bool GetHasDataDescriptor()
        {
            return header.IsEncrypted;
        }

        public void SetHasDataDescriptor(bool value)
        {
            header.IsEncrypted = value;
        }

        public long GetCreatedTicks()
        {
            return createdTicks;
        }

        public void SetCreatedTicks(long value)
        {
            createdTicks = value;
        }

        public long GetAccessedTicks()
        {
            return accessedTicks;
        }

        public void SetAccessedTicks(long value)
        {
            accessedTicks = value;
        }

        public bool GetIsUsed()
        {
            return isUsed;
        }

        public void SetIsUsed(bool value)
        {
            isUsed = value;
        }

        public bool IsAesMode()
        {
            return encryptionMode == 2;
        }

        public bool IsAesVersionTwo()
        {
            return encryptionMode == 2 && aesVersion == 2;
        }

        public bool IsUsedUnencrypted()
        {
            return isUsed && encryptionMode == 0;
        }

        /// <summary>
        /// Turning AES off writes mode 0 whatever the previous mode was, so it also clears a mode 1
        /// from ParseCentralExtra; the strength is left unchanged.
        /// </summary>
        public void SetAesMode(bool value)
        {
            int num;
            if (value)
            {
                int big = 2;
                num = big;
            }
            else
            {
                int big2 = 0;
                num = big2;
            }

            encryptionMode = num;
        }

        public bool IsEncryptedMode()
        {
            return IsAesMode() || IsLegacyEncrypted();
        }

        /// <summary>
        /// Mode 1 alone is not enough: after ParseCentralExtra sees an unknown algorithm id on a
        /// fresh entry, the mode is 1 but the strength is still 0, so this returns false.
        /// </summary>
        public bool IsLegacyEncrypted()
        {
            return encryptionMode == 1 && header.VersionNeeded >= 1 && header.VersionNeeded <= 3;
        }

        /// <summary>
        /// Always switches to AES mode, but only 1, 2 or 3 change the strength; a value such as 4
        /// leaves the previous strength in place.
        /// </summary>
        public void SetAesKeyStrength(int value)
        {
            encryptionMode = 2;
            bool flag = value != 1;
            if (!flag)
            {
                header.VersionNeeded = 1;
            }
            else
            {
                flag = value != 2;
                if (!flag)
                {
                    header.VersionNeeded = 2;
                }
                else
                {
                    flag = value != 3;
                    if (!flag)
                    {
                        header.VersionNeeded = 3;
                    }
                }
            }
        }

        public int GetEncryptionStrength()
        {
            return header.VersionNeeded;
        }

        public void SetEncryptionStrength(int value)
        {
            header.VersionNeeded = value;
        }

        public bool GetIsLocked()
        {
            return isLocked;
        }

        public void SetIsLocked(bool value)
        {
            isLocked = value;
        }

        public byte[] GetExtraData()
        {
            return header.extraBytes;
        }

        public void SetExtraData(byte[] value)
        {
            header.extraBytes = value;
        }

        public void SetPassword(string value)
        {
            password = value;
        }

        public void SetPassphrase(string value)
        {
            passphrase = value;
        }

        /// <summary>
        /// Three cases: a passphrase that OidMatcher.TextEquals matches to "" gives an empty key,
        /// an empty password uses DeriveKey on the passphrase alone, and otherwise DeriveSaltedKey
        /// uses both.
        /// </summary>
        public byte[] GetDerivedKey()
        {
            byte[] result;
            if (OidMatcher.TextEquals<string, string>(passphrase, "", 934, 967))
            {
                result = new byte[0];
            }
            else if (OidMatcher.TextEquals<string, string>(password, "", 415, 510))
            {
                result = ByteArrayHelper.DeriveKey(passphrase);
            }
            else
            {
                result = ByteArrayHelper.DeriveSaltedKey(passphrase, password);
            }
            return result;
        }

        public void SetExternalAttributes(int value)
        {
            externalAttributes = value;
        }

        public int GetExternalAttributes()
        {
            return externalAttributes;
        }

        public byte[] GetPayload()
        {
            return header.nameBytes;
        }

        public void SetPayload(byte[] value)
        {
            header.nameBytes = value;
        }

        public int GetDiskStart()
        {
            return header.CompressionMethod;
        }

        public void SetDiskStart(int value)
        {
            header.CompressionMethod = value;
        }

        public long GetCompressedSize()
        {
            return CompressedSize;
        }

        /// <summary>
        /// The flag is raised here but never cleared, so setting a large size and then a small one
        /// still leaves GetExtractVersion at 45.
        /// </summary>
        public void SetCompressedSize(long value)
        {
            CompressedSize = value;
            bool flag = CompressedSize <= ZipConstants.Zip64Limit;
            if (flag)
            {
                return;
            }

            SetEncryptionEnabled(true);
        }

        /// <summary>
        /// Gets the flags value.
        /// </summary>
        public int GetGeneralFlags()
        {
            return header.CompressedSize;
        }

        public void SetGeneralFlags(int value)
        {
            header.CompressedSize = value;
        }

        /// <summary>
        /// ORs bits in, so it can set bits but never clear them; SetGeneralFlags replaces the whole
        /// value.
        /// </summary>
        public void AddGeneralFlags(int value)
        {
            header.CompressedSize |= value;
        }

        public bool GetHasExtraData()
        {
            return hasExtraData;
        }

        public void SetHasExtraData(bool value)
        {
            hasExtraData = value;
        }

        public string GetComment()
        {
            return comment;
        }

        public void SetComment(string value)
        {
            comment = value;
        }

        public int GetExtractVersion()
        {
            int result;
            if (header.HasDataDescriptor)
            {
                result = 45;
            }
            else
            {
                result = header.ExtraLength;
            }
            return result;
        }

        public void SetExtractVersion(int value)
        {
            header.ExtraLength = value;
        }

        public int GetFlags()
        {
            return flags;
        }

        public void SetFlags(int value)
        {
            flags = value;
        }

        /// <summary>
        /// Expects the data part without its four-byte header, exactly 7 bytes: version at offsets
        /// 0–1 (only 1 or 2 accepted), strength byte at 4, method at 5–6. This is the layout
        /// BuildAesExtraData writes after its first four bytes. encryptionMode is not changed here.
        /// </summary>
        public void ParseAesExtraData(byte[] data)
        {
            if (data.Length != 7)
            {
                throw new IOException("AES: Unrecognized format for extra data.");
            }

            aesVersion = ZipArchive2.ReadUInt16At(data, 0);
            if (aesVersion != 1 && aesVersion != 2)
            {
                throw new IOException(SignerInfo.ConcatStrings<object, object, object>("AES: Unknown specification. [", aesVersion, "]", 'ŉ', 355));
            }

            // Any byte value becomes the strength; IsAesMode ignores it, while IsLegacyEncrypted
            // needs 1–3.
            header.VersionNeeded = data[4];

            int method = ZipArchive2.ReadUInt16At(data, 5);

            SetCompressionMethod(method);
        }

        /// <summary>
        /// Offsets 0–3 are read before the id check. For id 2 the mode becomes 1, and the three
        /// recognised algorithm ids give strength 1, 2 or 3; any other algorithm id keeps mode 1
        /// and leaves the strength as it was.
        /// </summary>
        public void ParseCentralExtra(byte[] data)
        {
            int headerId = ZipArchive2.ReadUInt16At(data, 0);
            int algorithmId = ZipArchive2.ReadUInt16At(data, 2);

            if (headerId != 2)
            {
                return;
            }

            encryptionMode = 1;

            if (algorithmId == 0x660E)
            {
                header.VersionNeeded = 1;
            }
            else if (algorithmId == 0x660F)
            {
                header.VersionNeeded = 2;
            }
            else
            {
                if (algorithmId != 0x6610)
                {
                    return;
                }

                header.VersionNeeded = 3;
            }
        }

        /// <summary>
        /// This method adds the AES block.
        /// </summary>
        public void BuildAesExtraData()
        {
            // Four header bytes, whose bytes 2–3 hold 7 to match the seven data bytes that follow.
            // Then comes the data ParseAesExtraData accepts: version 2 at 4–5, strength at 8, and
            // the method low byte first at 9–10.
            byte[] aesBlock = new byte[11];
            aesBlock[0] = 1;
            aesBlock[1] = 153;
            aesBlock[2] = 7;
            aesBlock[3] = 0;
            aesBlock[4] = 2;
            aesBlock[5] = 0;
            aesBlock[6] = 65;
            aesBlock[7] = 69;
            aesBlock[8] = (byte)header.VersionNeeded;
            aesBlock[9] = (byte)(header.UncompressedSize & 0xFF);
            aesBlock[10] = (byte)((header.UncompressedSize >> 8) & 0xFF);

            // Appends to the existing payload rather than replacing it, so each call adds another
            // 11-byte block.
            byte[] combined = new byte[header.nameBytes.Length + 11];
            ArrayUtil.Copy(header.nameBytes, 0, combined, 0, header.nameBytes.Length);
            ArrayUtil.Copy(aesBlock, 0, combined, header.nameBytes.Length, 11);

            header.nameBytes = combined;
        }

        /// <summary>
        /// A stored nonzero dosTime is returned as is; otherwise the value is packed from
        /// lastWriteTime, so 0 serves both as "unset" and as "not representable".
        /// </summary>
        public int GetDosTime()
        {
            int num;
            if (dosTime != 0)
            {
                num = dosTime;
            }
            else
            {
                DateTime dateTime = new DateTime(AttributeConverter.ToTicks(lastWriteTime));

                // The packed year is an offset from 1980, so earlier times encode as 0.
                if (OtherPrimeInfos.GetYear(ref dateTime, 'Ȭ', 512) < 1980)
                {
                    num = 0;
                }
                else
                {
                    // The year offset is masked to 7 bits and seconds are halved, which rounds an
                    // odd second down. For example, 2000-01-01 00:00:00 gives
                    // (20<<25)|(1<<21)|(1<<16) = 673251328.
                    num = (((OtherPrimeInfos.GetYear(ref dateTime, 'Ğ', 306) - 1980) & 0x7F) << 25) | (TarEntry.ExtractMonth(ref dateTime, 654, 645) << 21) | (IntKeyCipher.GetDay(ref dateTime, 995, 984) << 16) | (BlockTransform.GetTimePart(ref dateTime, '4', 32) << 11) | (dateTime.Minute << 5) | (dateTime.Second >> 1);
                }
            }

            return num;
        }

        public void SetLastWriteTimeNow()
        {
            // Clearing dosTime first makes GetDosTime and GetLastWriteTime derive from the new
            // time instead of an older DOS value.
            dosTime = 0;

            DateTime dateTime2 = TraceHelper.GetTimestamp('͋', 835);

            long num = TimeRecord.GetTicks(ref dateTime2, 'Ȓ', 547);
            lastWriteTime = AttributeConverter.FromTicks(num);
        }

        public void SetLastWriteTime(long time)
        {
            dosTime = 0;
            lastWriteTime = time;
        }

        /// <summary>
        /// A nonzero value overrides lastWriteTime in both getters until SetLastWriteTime or
        /// SetLastWriteTimeNow resets it; 0 hands control back to lastWriteTime.
        /// </summary>
        public void SetDosTime(int value)
        {
            dosTime = value;
        }

        public long GetLastWriteTime()
        {
            long result;
            if (dosTime != 0)
            {
                result = ConvertDosTime(dosTime);
            }
            else
            {
                result = lastWriteTime;
            }

            return result;
        }

        /// <summary>
        /// Reverses the packing in GetDosTime: 673251328 gives 2000-01-01 00:00:00. Seconds come
        /// back even, so 33 seconds stored as 16 returns as 32.
        /// </summary>
        public long ConvertDosTime(int t)
        {
            int second = 2 * (t & 0x1F);
            int minute = (t >> 5) & 0x3F;
            int hour = (t >> 11) & 0x1F;
            int day = (t >> 16) & 0x1F;
            int month = (t >> 21) & 0xF;
            int year = ((t >> 25) & 0x7F) + 1980;

            try
            {
                DateTime dateTime = new DateTime(year, month, day, hour, minute, second);
                return AttributeConverter.FromTicks(TimeRecord.GetTicks(ref dateTime, 'Ů', 351));
            }
            catch
            {
                return lastWriteTime;
            }
        }

        /// <summary>
        /// Runs once, before the first use of the type.
        /// </summary>
        static IZipEntry()
        {
            AsnResolverElement.RegisterResolver();
        }

        internal static void LocateHeaderData(byte[] data, SecBuffer[] buffers, ref int offset, ref int length, char tag1, int tag2)
        {
            SSLSockFilter.LocateData(data, buffers, ref offset, ref length);
        }

        /// <summary>
        /// Returns the invariant culture whatever tags are passed.
        /// </summary>
        internal static CultureInfo GetCultureInfo(char tag1, int tag2)
        {
            return CultureInfo.InvariantCulture;
        }
        #endregion
    }

    /// <summary>
    /// Integer codes 100 to 199 plus two wrappers; there is no constant for 107–110, 123, 136–149
    /// or 157–198.
    /// </summary>
    internal sealed class HashHelper
    {
        internal const int Code100 = 100;

        internal const int Code101 = 101;

        internal const int Code102 = 102;

        internal const int Code103 = 103;

        internal const int Code104 = 104;

        internal const int Code105 = 105;

        internal const int Code106 = 106;

        internal const int Code111 = 111;

        internal const int Code112 = 112;

        internal const int Code113 = 113;

        internal const int Code114 = 114;

        internal const int Code115 = 115;

        internal const int Code116 = 116;

        internal const int Code117 = 117;

        internal const int Code118 = 118;

        internal const int Code119 = 119;

        internal const int Code120 = 120;

        internal const int Code121 = 121;

        internal const int Code122 = 122;

        internal const int Code124 = 124;

        internal const int Code125 = 125;

        internal const int Code126 = 126;

        internal const int Code127 = 127;

        internal const int Code128 = 128;

        internal const int Code129 = 129;

        internal const int Code130 = 130;

        internal const int Code131 = 131;

        internal const int Code132 = 132;

        internal const int Code133 = 133;

        internal const int Code134 = 134;

        internal const int Code135 = 135;

        internal const int Code150 = 150;

        internal const int Code151 = 151;

        internal const int Code152 = 152;

        internal const int Code153 = 153;

        internal const int Code154 = 154;

        internal const int Code155 = 155;

        internal const int Code156 = 156;

        internal const int Code199 = 199;

        public HashHelper()
        {
        }

        static HashHelper()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Hashes the whole array in one ComputeHash call with the given algorithm instance.
        /// </summary>
        internal static byte[] ComputeHashBytes<T0>(T0 algorithm, byte[] data, int tag1, int tag2) where T0 : HashAlgorithm
        {
            return algorithm.ComputeHash(data);
        }

        internal static int ConvertPointerToInt(nint pointer, char tag1, short tag2)
        {
            return (int)pointer;
        }
    }
}
