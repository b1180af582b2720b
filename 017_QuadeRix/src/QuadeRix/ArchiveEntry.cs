/*
 * Holds the metadata of one entry in a zip-style archive: file name, sizes, CRC, compression
 * level, encryption kind and strength, extra-field bytes, comment, attributes and modification
 * time. Most values live in a shared StringEscape.ReaderState object, and the getters and setters
 * read and write its generically named slots. The encryption helpers set Width and Flags, and
 * GetEffectiveVersion, IsAesEncrypted and IsLegacyEncrypted read them back. The time methods keep
 * two forms, a packed DOS time in Count and Unix milliseconds in Timestamp, and a nonzero DOS time
 * always takes precedence. SetSize seals entries above ZipConstants.Zip32Limit, and GetAttributes
 * then returns DefaultAttributes.
 */
using System;
using System.IO;

namespace QuadeRix
{
	internal sealed class ArchiveEntry
	{
		public const int NoCompression = 0;

		public const int DefaultVersion = 8;

		public const int ExtractVersion = 9;

		public const int PlatformMarker = 98;

		public const int ClassicVersion = 12;

		/// <summary>
		/// Equals the value GetEffectiveVersion returns in place of the stored version for AES
		/// entries.
		/// </summary>
		public const int AesMethodCode = 99;

		public const int StatusPending = 1;

		public const int StatusActive = 2;

		public const int DeflateLevel = 4;

		/// <summary>
		/// Bit position of the day field in the packed value built by GetDosTime.
		/// </summary>
		public const int DosDateShift = 16;

		public const int CrcBufferSize = 32;

		public const int DefaultBufferSize = 32;

		public const int NoValue = -1;

		public const int TimeFieldCount = 10;

		public const int DefaultChunkSize = 20;

		/// <summary>
		/// GetAttributes returns this in place of the stored attributes once the entry is sealed.
		/// </summary>
		public const int DefaultAttributes = 45;

		public const int ModeRead = 1;

		public const int ModeWrite = 2;

		public const int ModeUpdate = 3;

		public const int ModeNone = 0;

		public const int EncryptionNone = 1;

		public const int EncryptionAes = 2;

		public const int CompressionStored = 1;

		public const int CompressionDeflated = 2;

		/// <summary>
		/// Passed as the second argument to EncodingHelper.EncodeWithCharset in DeriveKey, and only
		/// when the Matches check reports it unequal to the empty string.
		/// </summary>
		private string password;

		/// <summary>
		/// Bit set that SetFlags replaces and AddFlags ORs into, so bits added earlier stay set.
		/// </summary>
		private int flags;

		private int version;

		/// <summary>
		/// Together with Width 0 (no encryption kind), this makes IsPendingDecryption true.
		/// </summary>
		private bool modified;

		private bool locked;

		/// <summary>
		/// Set by SetSize when the size exceeds ZipConstants.Zip32Limit; setting Size directly
		/// bypasses that check.
		/// </summary>
		private bool isSealed;

		/// <summary>
		/// Starts as an empty array; WriteAesExtraData grows it by appending, and SetExtraData
		/// replaces it.
		/// </summary>
		private byte[] extraData;

		private string comment;

		/// <summary>
		/// -1 until set. The public field skips the sealing check that SetSize performs.
		/// </summary>
		public long Size;

		private int index;

		/// <summary>
		/// Filled only by ParseAesExtraData, which accepts only 1 or 2; HasAes256 requires 2.
		/// </summary>
		private int aesVendorVersion;

		/// <summary>
		/// Slot use: Text holds the file name, Prefix the raw name, Flags the strength, Width the
		/// encryption kind, Depth the level, Position the padding, StartOffset the CRC, EndOffset
		/// and Length the sizes, IsOpen the data descriptor, IsClosed UTF-8, Timestamp Unix ms,
		/// Count DOS time, Index the disk, Kind the attributes, Buffer the password hash.
		/// </summary>
		private StringEscape.ReaderState state;

		public ArchiveEntry(string fileName)
		{
			state = new StringEscape.ReaderState();
			password = "";
			string rawName = "";
			state.Prefix = rawName;
			int strength = 0;
			state.Flags = strength;
			flags = 0;
			int method = 0;
			state.Width = method;
			version = 8;
			int level = 4;
			state.Depth = level;
			int padding = 0;
			state.Position = padding;
			// -1 marks the CRC and both sizes as unknown until the reader or writer sets them.
			long crc = -1L;
			state.StartOffset = crc;
			long uncompressedSize = -1L;
			state.EndOffset = uncompressedSize;
			long compressedSize = -1L;
			state.Length = compressedSize;
			bool dataDescriptor = false;
			state.IsOpen = dataDescriptor;
			modified = false;
			bool utf8 = false;
			state.IsClosed = utf8;
			locked = false;
			// Timestamp 0 and DOS time 0 mean GetDosTime derives its value from Timestamp until
			// one of them is set.
			long ticks = 0L;
			state.Timestamp = ticks;
			int dosTime = 0;
			state.Count = dosTime;
			int diskNumber = -1;
			state.Index = diskNumber;
			int attributes = 20;
			state.Kind = attributes;
			isSealed = false;
			byte[] extra = new byte[0];
			extraData = extra;
			byte[] passwordHash = null;
			state.Buffer = passwordHash;
			comment = "";
			Size = -1L;
			index = -1;
			aesVendorVersion = 0;
			string name = fileName;
			state.Text = name;
		}

		public bool IsSealed()
		{
			bool result = isSealed;
			return result;
		}

		public void SetSealed(bool value)
		{
			isSealed = value;
		}

		public string GetFileName()
		{
			string result = state.Text;
			return result;
		}

		public void SetFileName(string value)
		{
			ArchiveEntry entry = this;
			string newValue = value;
			entry.state.Text = newValue;
		}

		public int GetVersion()
		{
			int result = version;
			return result;
		}

		public void SetVersion(int value)
		{
			version = value;
		}

		public int GetCompressionLevel()
		{
			int result = state.Depth;
			return result;
		}

		public void SetCompressionLevel(int value)
		{
			ArchiveEntry entry = this;
			int newValue = value;
			entry.state.Depth = newValue;
		}

		/// <summary>
		/// AES entries report 99 whatever version is stored. Example: version 20 with Width 2
		/// yields 99, and with Width 0 yields 20.
		/// </summary>
		public int GetEffectiveVersion()
		{
			int result;
			bool aes = IsAesEncrypted();
			if (!aes)
			{
				result = version;
			}
			else
			{
				result = 99;
			}
			return result;
		}

		public long GetCrc()
		{
			long result = state.StartOffset;
			return result;
		}

		public void SetCrc(long value)
		{
			ArchiveEntry entry = this;
			long newValue = value;
			entry.state.StartOffset = newValue;
		}

		public bool IsLocked()
		{
			bool result = locked;
			return result;
		}

		public void SetLocked(bool value)
		{
			locked = value;
		}

		public long GetUncompressedSize()
		{
			long result = state.EndOffset;
			return result;
		}

		public void SetUncompressedSize(long value)
		{
			ArchiveEntry entry = this;
			long newValue = value;
			entry.state.EndOffset = newValue;
		}

		public long GetCompressedSize()
		{
			long result = state.Length;
			return result;
		}

		public void SetCompressedSize(long value)
		{
			ArchiveEntry entry = this;
			long newValue = value;
			entry.state.Length = newValue;
		}

		public bool IsModified()
		{
			bool result = modified;
			return result;
		}

		public void SetModified(bool value)
		{
			modified = value;
		}

		public bool IsAesEncrypted()
		{
			bool result = state.Width == 2;
			return result;
		}

		public bool HasAes256()
		{
			bool result = state.Width == 2 && aesVendorVersion == 2;
			return result;
		}

		/// <summary>
		/// True only for an entry flagged modified that has no encryption kind set.
		/// </summary>
		public bool IsPendingDecryption()
		{
			bool result = modified && state.Width == 0;
			return result;
		}

		public void SetAesEncrypted(bool value)
		{
			ArchiveEntry entry = this;
			int newValue = (value ? 2 : 0);
			entry.state.Width = newValue;
		}

		public bool IsAnyEncrypted()
		{
			bool result = IsAesEncrypted() || IsLegacyEncrypted();
			return result;
		}

		/// <summary>
		/// Needs the legacy kind (Width 1) and a strength of 1 to 3. ParseHeaderFlags sets both.
		/// </summary>
		public bool IsLegacyEncrypted()
		{
			bool result = state.Width == 1 && (state.Flags == 1 || state.Flags == 2 || state.Flags == 3);
			return result;
		}

		/// <summary>
		/// Always switches the kind to AES (Width 2). Methods 1 to 3 map to the same strength
		/// number, and any other method keeps the earlier strength.
		/// </summary>
		public void ApplyEncryptionMethod(int method)
		{
			ArchiveEntry entry = this;
			int width = 2;
			entry.state.Width = width;
			bool differs = method != 1;
			if (!differs)
			{
				ArchiveEntry first = this;
				int strength = 1;
				first.state.Flags = strength;
			}
			else
			{
				differs = method != 2;
				if (!differs)
				{
					ArchiveEntry second = this;
					int strength = 2;
					second.state.Flags = strength;
				}
				else
				{
					differs = method != 3;
					if (!differs)
					{
						ArchiveEntry third = this;
						int strength = 3;
						third.state.Flags = strength;
					}
				}
			}
		}

		public int GetEncryptionStrength()
		{
			int result = state.Flags;
			return result;
		}

		public void SetEncryptionStrength(int value)
		{
			ArchiveEntry entry = this;
			int newValue = value;
			entry.state.Flags = newValue;
		}

		public bool HasDataDescriptor()
		{
			bool result = state.IsOpen;
			return result;
		}

		public void SetDataDescriptor(bool value)
		{
			ArchiveEntry entry = this;
			bool newValue = value;
			entry.state.IsOpen = newValue;
		}

		public byte[] GetPasswordHash()
		{
			byte[] result = state.Buffer;
			return result;
		}

		public void SetPasswordHash(byte[] value)
		{
			ArchiveEntry entry = this;
			byte[] newValue = value;
			entry.state.Buffer = newValue;
		}

		public void SetPassword(string value)
		{
			password = value;
		}

		public void SetRawName(string value)
		{
			ArchiveEntry entry = this;
			string newValue = value;
			entry.state.Prefix = newValue;
		}

		/// <summary>
		/// Returns an empty array when the raw name matches the empty string. Otherwise it encodes
		/// the raw name, using the password field as the extra argument only when that field is
		/// non-empty.
		/// </summary>
		public byte[] DeriveKey()
		{
			byte[] result;
			bool hasText = !TextHelper2.Matches<string, string>(state.Prefix, "", 66, 117);
			if (!hasText)
			{
				result = new byte[0];
			}
			else
			{
				hasText = !TextHelper2.Matches<string, string>(password, "", 652, 699);
				if (!hasText)
				{
					result = EncodingHelper.EncodeDefault(state.Prefix);
				}
				else
				{
					result = EncodingHelper.EncodeWithCharset(state.Prefix, password);
				}
			}
			return result;
		}

		public void SetDiskNumber(int value)
		{
			ArchiveEntry entry = this;
			int newValue = value;
			entry.state.Index = newValue;
		}

		public int GetDiskNumber()
		{
			int result = state.Index;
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

		public int GetIndex()
		{
			int result = index;
			return result;
		}

		public void SetIndex(int value)
		{
			index = value;
		}

		public long GetSize()
		{
			long result = Size;
			return result;
		}

		/// <summary>
		/// Example: a size one above Zip32Limit seals the entry. Lowering the size later does not
		/// unseal it, because only a true is ever passed here.
		/// </summary>
		public void SetSize(long value)
		{
			Size = value;
			bool fits = Size <= ZipConstants.Zip32Limit;
			if (!fits)
			{
				SetSealed(value: true);
			}
		}

		public int GetFlags()
		{
			int result = flags;
			return result;
		}

		public void SetFlags(int value)
		{
			flags = value;
		}

		/// <summary>
		/// ORs into the existing bits, unlike SetFlags. Example: flags 8 plus AddFlags(2) gives 10.
		/// </summary>
		public void AddFlags(int value)
		{
			flags |= value;
		}

		public bool IsUtf8()
		{
			bool result = state.IsClosed;
			return result;
		}

		public void SetUtf8(bool value)
		{
			ArchiveEntry entry = this;
			bool newValue = value;
			entry.state.IsClosed = newValue;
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

		public int GetAttributes()
		{
			int result;
			bool notSealed = !isSealed;
			if (!notSealed)
			{
				result = DefaultAttributes;
			}
			else
			{
				result = state.Kind;
			}
			return result;
		}

		public void SetAttributes(int value)
		{
			ArchiveEntry entry = this;
			int newValue = value;
			entry.state.Kind = newValue;
		}

		public int GetPadding()
		{
			int result = state.Position;
			return result;
		}

		public void SetPadding(int value)
		{
			ArchiveEntry entry = this;
			int newValue = value;
			entry.state.Position = newValue;
		}

		/// <summary>
		/// Expects exactly 7 bytes. It reads a 16-bit vendor version at offset 0, the strength from
		/// byte 4 and a 16-bit version at offset 5, and ignores bytes 2 and 3. A wrong length or a
		/// vendor version other than 1 or 2 throws IOException before any state changes.
		/// </summary>
		public void ParseAesExtraData(byte[] data)
		{
			bool valid = data.Length == 7;
			if (!valid)
			{
				throw new IOException("AES: Unrecognized format for extra data.");
			}
			aesVendorVersion = ZipArchive2.ReadUInt16(data, 0);
			valid = aesVendorVersion == 1 || aesVendorVersion == 2;
			if (!valid)
			{
				throw new IOException(Asn1BitString.JoinValues<object, object, object>("AES: Unknown specification. [", (object)aesVendorVersion, "]", 542, 638));
			}
			ArchiveEntry entry = this;
			int strength = data[4];
			entry.state.Flags = strength;
			SetVersion(ZipArchive2.ReadUInt16(data, 5));
		}

		/// <summary>
		/// Acts only when the 16-bit value at offset 0 is 2. It then marks the legacy kind and maps
		/// three algorithm codes to strengths 1, 2 and 3. An unknown code sets the kind but keeps
		/// the old strength, and any other format leaves the entry unchanged.
		/// </summary>
		public void ParseHeaderFlags(byte[] header)
		{
			int format = ZipArchive2.ReadUInt16(header, 0);
			int algorithm = ZipArchive2.ReadUInt16(header, 2);
			bool differs = format != 2;
			if (!differs)
			{
				ArchiveEntry entry = this;
				int width = 1;
				entry.state.Width = width;
				differs = algorithm != 26126;
				if (!differs)
				{
					ArchiveEntry first = this;
					int strength = 1;
					first.state.Flags = strength;
				}
				else
				{
					differs = algorithm != 26127;
					if (!differs)
					{
						ArchiveEntry second = this;
						int strength = 2;
						second.state.Flags = strength;
					}
					else
					{
						differs = algorithm != 26128;
						if (!differs)
						{
							ArchiveEntry third = this;
							int strength = 3;
							third.state.Flags = strength;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds an 11-byte block: eight fixed bytes, the low byte of the strength, then the
		/// version low byte first. The block is appended after any existing extra data, so each
		/// call adds another block.
		/// </summary>
		public void WriteAesExtraData()
		{
			byte[] header = new byte[11];
			header[0] = 1;

			header[1] = 153;

			header[2] = 7;

			header[3] = 0;

			header[4] = 2;

			header[5] = 0;

			header[6] = 65;

			header[7] = 69;

			int strength = state.Flags;
			header[8] = (byte)(strength & 255);
			int low = version;
			header[9] = (byte)(low & 255);
			int high = version;
			header[10] = (byte)(high >> 8 & 255);
			byte[] combined = new byte[extraData.Length + 11];
			UtilityHelpers.CopyArray(extraData, 0, combined, 0, extraData.Length);
			UtilityHelpers.CopyArray(header, 0, combined, extraData.Length, 11);
			extraData = combined;
		}

		/// <summary>
		/// A nonzero cached DOS time is returned as is. Otherwise the value is packed from
		/// Timestamp and is 0 when the value DateFromParts returns is below 1980.
		/// </summary>
		public int GetDosTime()
		{
			DateTime time;
			int result;
			bool check = state.Count == 0;
			if (!check)
			{
				result = state.Count;
			}
			else
			{
				time = new DateTime(UnixTime.FromUnixMillis(state.Timestamp));
				check = MailClient.DateFromParts(ref time, '˖', 697) >= 1980;
				if (!check)
				{
					result = 0;
				}
				else
				{
					// Fields from high to low: 7-bit offset from 1980, month, day, hour, minute
					// and halved seconds. Example: 14:30:59 packs hour 14 at bit 11, minute 30 at
					// bit 5 and 29 in the low bits, so odd seconds are lost.
					result = (MailClient.DateFromParts(ref time, 'ͤ', 779) - 1980 & 127) << 25 | time.Month << 21 | GisbRequestHandler.GetDayOfMonth(ref time, '4', 82) << DosDateShift | time.Hour << 11 | time.Minute << 5 | time.Second >> 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Clearing Count makes GetDosTime and GetLastWriteTime use the new Timestamp.
		/// </summary>
		public void SetCurrentTime()
		{
			ArchiveEntry entry = this;
			int dosTime = 0;
			entry.state.Count = dosTime;
			ArchiveEntry target = this;
			DateTime now = OpmlReader.GetTimestamp(465, 471);
			long ticks = UnixTime.ToUnixMillis(MimeEnvelope.GetTicks(ref now, 494, 503));
			target.state.Timestamp = ticks;
		}

		/// <summary>
		/// Stores the value unchanged in the Timestamp slot and clears the cached DOS time.
		/// </summary>
		public void SetLastWriteTicks(long value)
		{
			ArchiveEntry entry = this;
			int dosTime = 0;
			entry.state.Count = dosTime;
			ArchiveEntry target = this;
			long ticks = value;
			target.state.Timestamp = ticks;
		}

		public void SetDosTime(int value)
		{
			ArchiveEntry entry = this;
			int newValue = value;
			entry.state.Count = newValue;
		}

		/// <summary>
		/// Prefers the DOS time when one is stored, so a time set through SetDosTime wins over
		/// Timestamp.
		/// </summary>
		public long GetLastWriteTime()
		{
			long result;
			bool noDosTime = state.Count == 0;
			if (!noDosTime)
			{
				result = ConvertDosTime(state.Count);
			}
			else
			{
				result = state.Timestamp;
			}
			return result;
		}

		/// <summary>
		/// Reverses the packing in GetDosTime. Example: a low field of 5 gives 10 seconds, and a
		/// year field of 0 gives 1980.
		/// </summary>
		public long ConvertDosTime(int dosTime)
		{
			int seconds = 2 * (dosTime & 31);
			int minutes = dosTime >> 5 & 63;
			int hours = dosTime >> 11 & 31;
			int day = dosTime >> 16 & 31;
			int month = dosTime >> 21 & 15;
			int year = (dosTime >> 25 & 127) + 1980;
			// Fields that form no valid date, such as month 0 or day 0, make the DateTime
			// constructor throw, and the catch falls back to the stored Timestamp.
			try
			{
				DateTime time = new DateTime(year, month, day, hours, minutes, seconds);
				return UnixTime.ToUnixMillis(MimeEnvelope.GetTicks(ref time, 235, 242));
			}
			catch
			{
				return state.Timestamp;
			}
		}

		/// <summary>
		/// Bundles an offset with a TextBuffer2 source and a StreamWrapper buffer. It has no
		/// behavior of its own, and its fields are internal and set directly by callers.
		/// </summary>
		internal sealed class EntryContext
		{
			internal long Offset;

			internal TextBuffer2 Source;

			internal StreamWrapper Buffer;

			internal EntryContext()
			{
			}
		}
	}
}
