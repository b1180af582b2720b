/*
 * Stores the metadata for one archive entry: name, sizes, method, timestamps, comment, and the
 * encryption settings kept in the EntryOptions instance x. The accessors read and write either own
 * fields or x. The encryption mode is encoded in x.v and x.J, which can be set by the AES setters,
 * by ParseAesExtraData or by ParseExtraField. Timestamps are kept both as milliseconds and as a
 * packed DOS value, and the DOS value takes precedence whenever it is nonzero.
 */
using System;
using System.IO;

namespace ZipOpsc
{
	internal sealed class ZipEntry
	{
		private string encodingName;

		private string entryName;

		private int diskStart;

		private int compressionMethod;

		private int versionMadeBy;

		private long compressedSize;

		private bool folder;

		private bool dirty;

		private long lastModified;

		private byte[] extraData;

		private string comment;

		public long uncompressedSize;

		private int aesVendorVersion;

		internal static byte[] signatureBytes;

		private EntryOptions x;

		/// <summary>
		/// Defaults: method 8, x.f 4, header length 20, and sizes, checksum and header offset all
		/// -1 until they are set.
		/// </summary>
		public ZipEntry(string name)
		{
			x = new EntryOptions();
			encodingName = "";
			x.s = "";
			x.J = 0;
			diskStart = 0;
			x.v = 0;
			compressionMethod = 8;
			x.f = 4;
			versionMadeBy = 0;
			compressedSize = -1L;
			x.X = -1L;
			x.m = -1L;
			folder = false;
			x.K = false;
			dirty = false;
			x.A = false;
			lastModified = 0L;
			x.H = 0;
			x.d = -1;
			x.T = 20;
			x.P = false;
			x.E = new byte[0];
			extraData = null;
			comment = "";
			uncompressedSize = -1L;
			x.B = -1;
			aesVendorVersion = 0;
			entryName = name;
		}

		public bool IsEncrypted()
		{
			return x.P;
		}

		public void SetEncrypted(bool value)
		{
			x.P = value;
		}

		public string GetEntryName()
		{
			return entryName;
		}

		public int GetCompressionMethod()
		{
			return compressionMethod;
		}

		public void SetCompressionMethod(int value)
		{
			compressionMethod = value;
		}

		public int GetVersionNeeded()
		{
			return x.f;
		}

		public void SetVersionNeeded(int value)
		{
			x.f = value;
		}

		/// <summary>
		/// Reports 99 in place of the stored method whenever x.v is 2, while the stored method
		/// itself is left unchanged.
		/// </summary>
		public int GetEffectiveMethod()
		{
			int result;
			if (!IsAesMode())
			{
				result = compressionMethod;
			}
			else
			{
				result = 99;
			}
			return result;
		}

		public long GetCompressedSize()
		{
			return compressedSize;
		}

		public void SetCompressedSize(long value)
		{
			compressedSize = value;
		}

		public bool IsStreamed()
		{
			return x.A;
		}

		public void SetStreamed(bool value)
		{
			x.A = value;
		}

		public long GetChecksum()
		{
			return x.X;
		}

		public void SetChecksum(long value)
		{
			x.X = value;
		}

		public long GetHeaderOffset()
		{
			return x.m;
		}

		public void SetHeaderOffset(long value)
		{
			x.m = value;
		}

		public bool IsLocalFlagSet()
		{
			return x.K;
		}

		public void SetLocalFlag(bool value)
		{
			x.K = value;
		}

		public bool IsAesMode()
		{
			return x.v == 2;
		}

		public bool IsAes256()
		{
			return x.v == 2 && aesVendorVersion == 2;
		}

		public bool IsPlainStored()
		{
			return x.K && x.v == 0;
		}

		public void SetAesEncryption(bool value)
		{
			x.v = value ? 2 : 0;
		}

		public bool UsesAes()
		{
			return IsAesMode() || IsZipCryptoEncrypted();
		}

		/// <summary>
		/// Requires x.v to be 1 and x.J to be 1, 2 or 3; ParseExtraField is the shown path that
		/// sets this combination.
		/// </summary>
		public bool IsZipCryptoEncrypted()
		{
			return x.v == 1 && (x.J == 1 || x.J == 2 || x.J == 3);
		}

		/// <summary>
		/// x.v becomes 2 for any argument, but x.J changes only for 1 to 3, so any other value
		/// keeps the previous strength.
		/// </summary>
		public void SetAesStrength(int value)
		{
			x.v = 2;
			if (value == 1)
			{
				x.J = 1;
			}
			else if (value == 2)
			{
				x.J = 2;
			}
			else if (value == 3)
			{
				x.J = 3;
			}
		}

		public int GetAesStrength()
		{
			return x.J;
		}

		public bool IsFolder()
		{
			return folder;
		}

		public void SetFolder(bool value)
		{
			folder = value;
		}

		public byte[] GetExtraData()
		{
			return extraData;
		}

		public void SetExtraData(byte[] value)
		{
			extraData = value;
		}

		public void SetPassword(string value)
		{
			encodingName = value;
		}

		public void SetVerifier(string value)
		{
			x.s = value;
		}

		/// <summary>
		/// Returns an empty array while x.s is empty; otherwise it encodes x.s, using encodingName
		/// only when that is non-empty.
		/// </summary>
		public byte[] GetEncryptionHeader()
		{
			byte[] result;
			if (x.s == "")
			{
				result = new byte[0];
			}
			else if (encodingName == "")
			{
				result = PemEncoding.EncodeDefault(x.s);
			}
			else
			{
				result = PemEncoding.EncodeNamed(x.s, encodingName);
			}
			return result;
		}

		public void SetSplitIndex(int value)
		{
			x.d = value;
		}

		public int GetSplitIndex()
		{
			return x.d;
		}

		public byte[] GetEncryptionKeyData()
		{
			return x.E;
		}

		public void SetEncryptionKeyData(byte[] value)
		{
			x.E = value;
		}

		public void SetSplitOffset(int value)
		{
			x.B = value;
		}

		public long GetUncompressedSize()
		{
			return uncompressedSize;
		}

		/// <summary>
		/// Any size above ZipLimits.MaxSafeOffset turns on the flag reported by IsEncrypted, which
		/// also makes GetHeaderLength return 45. Setting a smaller size afterwards does not clear
		/// that flag.
		/// </summary>
		public void SetUncompressedSize(long value)
		{
			uncompressedSize = value;
			if (uncompressedSize > ZipLimits.MaxSafeOffset)
			{
				SetEncrypted(true);
			}
		}

		public int GetDiskStart()
		{
			return diskStart;
		}

		public void SetDiskStart(int value)
		{
			diskStart = value;
		}

		public bool IsDirty()
		{
			return dirty;
		}

		public void SetDirty(bool value)
		{
			dirty = value;
		}

		public string GetComment()
		{
			return comment;
		}

		public void SetComment(string value)
		{
			comment = value;
		}

		public int GetHeaderLength()
		{
			int result;
			if (x.P)
			{
				result = 45;
			}
			else
			{
				result = x.T;
			}
			return result;
		}

		public void SetHeaderLength(int value)
		{
			x.T = value;
		}

		public void SetVersionMadeBy(int value)
		{
			versionMadeBy = value;
		}

		/// <summary>
		/// Expects exactly 7 bytes: a little-endian version at 0 that must be 1 or 2, the strength
		/// byte at 4, and a little-endian method at 5.
		/// </summary>
		public void ParseAesExtraData(byte[] data)
		{
			if (data.Length != 7)
			{
				throw new IOException("AES: Unrecognized format for extra data.");
			}
			aesVendorVersion = ZipArchiveReader.ReadUInt16Le(data, 0);
			if (aesVendorVersion != 1 && aesVendorVersion != 2)
			{
				throw new IOException("AES: Unknown specification. [" + aesVendorVersion + "]");
			}
			x.J = data[4];
			SetCompressionMethod(ZipArchiveReader.ReadUInt16Le(data, 5));
		}

		public void ParseExtraField(byte[] data)
		{
			// Only format 2 changes anything. It sets x.v to 1 and maps the three algorithm ids to
			// strengths 1 to 3; an unknown id leaves x.J as it was.
			int format = ZipArchiveReader.ReadUInt16Le(data, 0);
			int algorithm = ZipArchiveReader.ReadUInt16Le(data, 2);
			if (format == 2)
			{
				x.v = 1;
				if (algorithm == 26126)
				{
					x.J = 1;
				}
				else if (algorithm == 26127)
				{
					x.J = 2;
				}
				else if (algorithm == 26128)
				{
					x.J = 3;
				}
			}
		}

		/// <summary>
		/// Appends an 11-byte record after the existing bytes in x.E. The last seven bytes follow
		/// the layout that ParseAesExtraData reads: strength at index 8, and the method low byte
		/// then high byte at 9 and 10.
		/// </summary>
		public void BuildAesExtraData()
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
			header[8] = (byte)x.J;
			header[9] = (byte)(compressionMethod & 255);
			header[10] = (byte)(compressionMethod >> 8 & 255);
			byte[] combined = new byte[x.E.Length + 11];
			ZipUtilities.CopyBlock(x.E, 0, combined, 0, x.E.Length);
			ZipUtilities.CopyBlock(header, 0, combined, x.E.Length, 11);
			x.E = combined;
		}

		public int GetDosDateTime()
		{
			int result;
			if (x.H != 0)
			{
				result = x.H;
			}
			else
			{
				// Years before 1980 cannot be represented in the 7-bit year field, so 0 is
				// returned for them.
				DateTime time = new DateTime(DateTimeConverter.FromUnixMilliseconds(lastModified));
				if (time.Year < 1980)
				{
					result = 0;
				}
				else
				{
					// Seconds are halved to fit into 5 bits, so 59 is stored as 29 and read back
					// by ConvertDosTime as 58.
					result = (time.Year - 1980 & 127) << 25 | time.Month << 21 | time.Day << 16 | time.Hour << 11 | time.Minute << 5 | time.Second >> 1;
				}
			}
			return result;
		}

		public void ResetLastModified()
		{
			x.H = 0;
			lastModified = DateTimeConverter.ToUnixMilliseconds(DateTime.Now.Ticks);
		}

		/// <summary>
		/// Clears the DOS value so that the millisecond value set here takes effect in both
		/// getters.
		/// </summary>
		public void SetLastModified(long value)
		{
			x.H = 0;
			lastModified = value;
		}

		public void SetDosDateTime(int value)
		{
			x.H = value;
		}

		public long GetLastModified()
		{
			long result;
			if (x.H != 0)
			{
				result = ConvertDosTime(x.H);
			}
			else
			{
				result = lastModified;
			}
			return result;
		}

		public long ConvertDosTime(int dosTime)
		{
			int second = 2 * (dosTime & 31);
			int minute = dosTime >> 5 & 63;
			int hour = dosTime >> 11 & 31;
			int day = dosTime >> 16 & 31;
			int month = dosTime >> 21 & 15;
			int year = (dosTime >> 25 & 127) + 1980;
			try
			{
				// Field values that form no valid date, such as a month or day of 0, make the
				// DateTime constructor throw, and the stored milliseconds are then returned
				// instead.
				DateTime time = new DateTime(year, month, day, hour, minute, second);
				return DateTimeConverter.ToUnixMilliseconds(time.Ticks);
			}
			catch
			{
				return lastModified;
			}
		}
	}
}
