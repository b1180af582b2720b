/*
 * Holds the metadata of one zip archive entry: name, compression method, sizes, local offset,
 * flags, comment, extra-field bytes, encryption settings and modification time. Many accessors
 * read and write members of a CloudConnection.ConnectionSettings instance whose names differ from
 * the accessor names. Encryption state is split across encryptionKind, settings.Port and
 * settings.Flags, which are set by the setters or by parsing extra-field blocks. Modification time
 * is kept either as a raw packed DOS value or as a millisecond count, and a nonzero raw value
 * takes precedence.
 */
using System;
using System.IO;

namespace QuadeRix
{
	/// <summary> Describes one entry of a zip archive.
	/// </summary>
	internal sealed class ZipEntry
	{
		public const int Stored = 0;

		public const int Deflated = 8;

		public const int Deflate64 = 9;

		public const int AesMethod98 = 98; //  0x62

		public const int Bzip2 = 12;

		public const int AesMethod99 = 99; //  0x63

		public const int Shrunk = 1;

		public const int Reduced2 = 2;

		public const int Reduced4 = 4;


		public const int Reduced16 = unchecked((int) 0x0010);

		public const int Imploded32 = 32; //  0x20

		/// <summary>
		/// Imploded64 has the same value as Imploded32, so one switch cannot use both as case
		/// labels.
		/// </summary>
		public const int Imploded64 = 32; //  0x00000020

		public const int NoCompressionMarker = -1;

		public const int Version10 = 10;

		public const int Version20 = 20; //  0x14

		public const int Version45 = 45; //  0x2D

		public const int EncryptionOne = 1;

		public const int EncryptionTwo = 2;

		public const int EncryptionThree = 3;


		public const int ModeNone = 0;

		public const int ModeOne = 1;

		public const int ModeTwo = 2;

		public const int KeyOne = 1;

		public const int KeyTwo = 2;

		private System.String name;

		private int flags;

		private int encryptionKind;

		private int compressionMethod;

		private int internalAttributes;

		private long localOffset;

		private bool extracted;

		private bool utf8;

		private long ticks;

		private int versionNeeded;

		private byte[] extraData;

		private System.String comment;

		public long UncompressedSize;

		private int fileIndex;
		/// <summary>
		/// Backing store for many properties. Name holds the password, Address the path, and Port
		/// the encryption method. Flags holds the AES version, Timestamp the size, Expiry the tick
		/// value, Limit the raw DOS time, Offset the key length, Retries the buffer size and
		/// Payload the verifier. IsCompressed, IsSecure and IsEnabled back IsEncrypted, IsStreamed
		/// and GetHasDataDescriptor.
		/// </summary>
		private CloudConnection.ConnectionSettings settings;

		/// <summary>
		/// The default method is Deflated (8) with version 20. Size, tick and offset values start
		/// at -1, with empty extra data and comment. The raw DOS time is zero, so GetDosTime starts
		/// from a ticks value of zero.
		/// </summary>
		public ZipEntry(System.String name)
		{
			settings = new CloudConnection.ConnectionSettings();
			settings.Name = "";
			settings.Address = "";
			settings.Port = 0;
			flags = 0;
			encryptionKind = 0;
			this.compressionMethod = 0x8;
			settings.Retries = 4;
			internalAttributes = 0;
			settings.Timestamp = -1;
			settings.Expiry = -1;
			localOffset = -1;
			extracted = false;
			settings.IsSecure = false;
			utf8 = false;
			settings.IsEnabled = false;
			ticks = 0;
			settings.Limit = 0;
			settings.Offset = -1;
			this.versionNeeded = 20;
			settings.IsCompressed = false;
			extraData = new byte[0];
			settings.Payload = null;
			comment = "";
			UncompressedSize = -1;
			this.fileIndex = -1;
			settings.Flags = 0;
			this.name = name;
		}

		public bool IsEncrypted()
		{
			return settings.IsCompressed;
		}

		public void SetEncrypted(bool encrypted)
		{
			settings.IsCompressed = encrypted;
		}

		public System.String GetName()
		{
			return name;
		}

		public void SetName(System.String name)
		{
			this.name = name;
		}

		public int GetFileMode()
		{
			return this.compressionMethod;
		}

		public void SetFileMode(int method)
		{
			this.compressionMethod = method;
		}

		public int GetBufferSize()
		{
			return settings.Retries;
		}

		public void SetBufferSize(int size)
		{
			settings.Retries = size;
		}

		/// <summary>
		/// Returns the compression method unless the entry is AES, in which case it returns 99
		/// (AesMethod99).
		/// </summary>
		public int GetVersionNeeded()
		{
			if (!IsAesEncrypted())
			{
				return this.compressionMethod;
			}
			return AesMethod99;
		}

		public long GetSize()
		{
			return settings.Timestamp;
		}

		public void SetSize(long size)
		{
			settings.Timestamp = size;
		}

		public bool GetHasDataDescriptor()
		{
			return settings.IsEnabled;
		}

		public void SetHasDataDescriptor(bool hasDescriptor)
		{
			settings.IsEnabled = hasDescriptor;
		}

		/// <summary>
		/// Reads settings.Expiry, not the ticks field that the DOS time methods use.
		/// </summary>
		public long GetTicks()
		{
			return settings.Expiry;
		}

		public void SetTicks(long value)
		{
			settings.Expiry = value;
		}

		public long GetLocalOffset()
		{
			return localOffset;
		}

		public void SetLocalOffset(long offset)
		{
			localOffset = offset;
		}

		public bool IsStreamed()
		{
			return settings.IsSecure;
		}

		public void SetStreamed(bool streamed)
		{
			settings.IsSecure = streamed;
		}

		public bool IsAesEncrypted()
		{
			// Encryption kind 2 (the Reduced2 value) marks AES. AES version 2 also needs
			// settings.Flags equal to 2, which ReadAesExtra can set.
			return encryptionKind == Reduced2;
		}

		public bool IsAesVersionTwo()
		{
			return encryptionKind == Reduced2 && settings.Flags == KeyTwo;
		}

		public bool NeedsEncryptionHeader()
		{
			return settings.IsSecure && encryptionKind == Stored;
		}

		public void SetAesState(bool aes)
		{
			encryptionKind = aes ? Reduced2 : Stored;
		}

		public bool RequiresPassword()
		{
			return IsAesEncrypted() || IsZipCrypto();
		}

		public bool IsZipCrypto()
		{
			// Kind 1 with a Port of 1, 2 or 3 marks ZipCrypto. Only ReadZipCryptoExtra sets kind
			// 1.
			return encryptionKind == EncryptionOne && (settings.Port == ModeOne || settings.Port == ModeTwo || settings.Port == EncryptionThree);
		}

		public void SetEncryptionMethod(int method)
		{
			// Always switches the entry to the AES kind. Port changes only for methods 1, 2 and 3;
			// any other value keeps the previous Port.
			encryptionKind = Reduced2;
			if (method == ModeOne)
			{
				settings.Port = ModeOne;
			}
			else if (method == ModeTwo)
			{
				settings.Port = ModeTwo;
			}
			else if (method == EncryptionThree)
			{
				settings.Port = EncryptionThree;
			}
		}

		public int GetEncryptionMethod()
		{
			return settings.Port;
		}

		public void SetEncryptionType(int type)
		{
			settings.Port = type;
		}

		public bool IsExtracted()
		{
			return extracted;
		}

		public void SetExtracted(bool value)
		{
			extracted = value;
		}

		public byte[] GetVerifier()
		{
			return settings.Payload;
		}

		public void SetVerifier(byte[] verifier)
		{
			settings.Payload = verifier;
		}

		public void SetPassword(System.String password)
		{
			settings.Name = password;
		}

		public void SetPath(System.String path)
		{
			settings.Address = path;
		}

		public byte[] DeriveKey()
		{
			byte[] res;
			// Picks one of three results from TextHelper2.Matches checks, first on the path and
			// then on the password: an empty array, the path encoded alone, or the path encoded
			// with the password.
			if (TextHelper2.Matches<System.String, System.String>(settings.Address, "", 960, 1015))
			{
				res = new byte[0];
			}
			else if (TextHelper2.Matches<System.String, System.String>(settings.Name, "", 653, 698))
			{
				res = DataCodec.EncodeDefault(settings.Address);
			}
			else
			{
				res = DataCodec.EncodeWithName(settings.Address, settings.Name);
			}
			return res;
		}

		public void SetKeyLength(int length)
		{
			settings.Offset = length;
		}

		public int GetKeyLength()
		{
			return settings.Offset;
		}

		public byte[] GetExtraData()
		{
			return extraData;
		}

		public void SetExtraData(byte[] data)
		{
			extraData = data;
		}

		public int GetFileIndex()
		{
			return this.fileIndex;
		}

		public void SetFileIndex(int index)
		{
			this.fileIndex = index;
		}

		public long GetUncompressedSize()
		{
			return UncompressedSize;
		}

		public void SetUncompressedSize(long size)
		{
			UncompressedSize = size;

			// A smaller size does not clear this flag; only SetEncrypted(false) does. While the
			// flag is set, GetVersionNeededToExtract reports 45.
			if (UncompressedSize > ZipConstants2.MaxZip32Value)
			{
				// The local and central directory contents for this item
				// will contain the new size in zip64 extra data.
				SetEncrypted(true);
			}
		}

		public int GetFlags()
		{
			return flags;
		}

		public void SetFlags(int value)
		{
			flags = value;
		}

		public void AddFlags(int value)
		{
			flags |= value;
		}

		public bool IsUtf8()
		{
			return utf8;
		}

		public void SetUtf8(bool value)
		{
			utf8 = value;
		}

		public System.String GetComment()
		{
			return comment;
		}
		
		public void SetComment(System.String value)
		{
			comment = value;
		}

		public int GetVersionNeededToExtract()
		{
			if (settings.IsCompressed)
			{
				return Version45;
			}
			return versionNeeded;
		}

		public void SetCompressionLevel(int value)
		{
			versionNeeded = value;
		}

		public int GetInternalAttributes()
		{
			return internalAttributes;
		}

		public void SetInternalAttributes(int value)
		{
			internalAttributes = value;
		}


		public void ReadAesExtra(byte[] from)
		{
			int len;
			// Expects exactly 7 bytes. A 16-bit version at offset 0 must be 1 or 2, the byte at 4
			// goes into Port, and the 16-bit value at 5 becomes the compression method.
			// encryptionKind is left untouched.
			if (from.Length != 7)
			{
				throw new System.IO.IOException("AES: Unrecognized format for extra data.");
			}

			settings.Flags = ZipArchive2.ReadUInt16(from, 0);
			if (settings.Flags != ModeOne && settings.Flags != KeyTwo)
				throw new System.IO.IOException(Asn1BitString.JoinValues<object, object, object>("AES: Unknown specification. [", (object)settings.Flags, "]", 407, 503));

			len = ZipArchive2.ReadUInt16(from, 2);
			settings.Port = from[4];
			this.SetFileMode(ZipArchive2.ReadUInt16(from, 5));
		}


		public void ReadZipCryptoExtra(byte[] from)
		{
			int sig = ZipArchive2.ReadUInt16(from, 0);
			int reg1 = ZipArchive2.ReadUInt16(from, 2);
			int reg2 = ZipArchive2.ReadUInt16(from, 4);
			int reg3 = ZipArchive2.ReadUInt16(from, 6);

			// Only a first value of 2 has any effect. It sets kind 1, and a second value of 26126,
			// 26127 or 26128 maps to Port 1, 2 or 3; any other value leaves Port unchanged.
			if (sig == Reduced2)
			{
				encryptionKind = EncryptionOne;
				if (reg1 == 26126)
				{
					settings.Port = ModeOne;
				}
				else if (reg1 == 26127)
				{
					settings.Port = ModeTwo;
				}
				else if (reg1 == 26128)
				{
					settings.Port = EncryptionThree;
				}
			}
		}

		public void AppendAesExtra()
		{
			// Eight fixed bytes are followed by Port and the compression method, low byte first;
			// method 8 gives 0x08, 0x00.
			byte[] header = new byte[11];

			header[0] = (byte) 0x01;
			header[1] = (byte) 0x99;
			header[2] = (byte) 0x07;
			header[3] = (byte) 0x00;
			header[4] = (byte) 0x02;
			header[5] = (byte) 0x00;
			header[6] = (byte) 0x41;
			header[7] = (byte) 0x45;
			header[8] = (byte) settings.Port;
			header[9] = (byte) (this.compressionMethod & 0x00ff);
			header[10] = (byte) ((this.compressionMethod >> 8) & 0x00ff);

			// The block is appended after the existing extra data, so each call adds another copy.
			byte[] newEb = new byte[extraData.Length + 11];

			ArrayUtil.A(extraData, 0, newEb, 0, extraData.Length);
			ArrayUtil.A(header, 0, newEb, extraData.Length, 11);

			extraData = newEb;
		}

		public int GetDosTime()
		{
			// A raw value from SetDosTimeRaw wins. Otherwise the time comes from the ticks field
			// through UnixTime.FromUnixMillis.
			if (settings.Limit != 0)
			{
				return settings.Limit;
			}

			System.DateTime time = new System.DateTime(UnixTime.FromUnixMillis(ticks));
			// The packed field stores an offset from 1980, so values below 1980 give 0.
			if (MailClient.DateFromParts(ref time, 'Ə', 480) < 1980)
			{
				return 0;
			}

			// Packs the offset from 1980 into bits 25–31, month into 21–24, day into 16–20, hour
			// into 11–15 and minute into 5–10. Seconds are halved into bits 0–4, so 21 seconds
			// packs as 10.
			return (MailClient.DateFromParts(ref time, 'Ɠ', 508) - 1980 & 0x7F) << 25
				| time.Month << 21
				| GisbRequestHandler.GetDayOfMonth(ref time, 'Œ', 308) << 16
				| time.Hour << 11
				| time.Minute << 5
				| time.Second >> 1;
		}

		public void SetDosTimeNow()
		{
			// Clearing the raw value makes GetDosTime and GetLastModified use the ticks field set
			// here.
			settings.Limit = 0;
			System.DateTime now = OpmlReader.GetTimestamp(35, 37);
			ticks = UnixTime.ToUnixMillis(MimeEnvelope.GetTicks(ref now, 955, 930));
		}

		public void SetDosTimeFromTicks(long value)
		{
			settings.Limit = 0;
			ticks = value;
		}

		public void SetDosTimeRaw(int dosTime)
		{
			settings.Limit = dosTime;
		}

		public long GetLastModified()
		{
			if (settings.Limit != 0)
			{
				return ConvertDosTime(settings.Limit);
			}
			else
			{
				return ticks;
			}
		}

		/// <summary>
		/// Unpacks the layout that GetDosTime builds. For example, 40 in bits 25–31 gives 2020, and
		/// 10 in the low bits gives 20 seconds. Fields that DateTime rejects make the constructor
		/// throw, and the method then returns the ticks field. Examples are month 0 from h = 0, or
		/// 62 seconds when the low bits are 31.
		/// </summary>
		public long ConvertDosTime(int h)
		{
			int seconds = 2*(h & 31);
			int minutes = (h >> 5) & 63;
			int hours = (h >> 11) & 31;
			int day = (h >> 16) & 31;
			int month = ((h >> 21) & 15);
			int year = (((h >> 25) & 127) + 1980);

			try
			{
				System.DateTime result = new System.DateTime(year, month, day, hours, minutes, seconds);
				return UnixTime.ToUnixMillis(MimeEnvelope.GetTicks(ref result, 486, 511));
			}
			catch
			{
				// Invalid date fields; fall back to the stored time.
				return ticks;
			}
		}
	}
}
