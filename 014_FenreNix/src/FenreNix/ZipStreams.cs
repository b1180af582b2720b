/*
 * Reads and writes ZIP archive entries. On the read side, DecryptStream strips the per-byte XOR
 * cipher and its 12-byte header, CrcCheckStream checks the bytes read against an expected checksum
 * when the stream closes, and SegmentStream exposes a bounded window of a shared random-access
 * source. On the write side, ZipOutputStream writes one local header per entry and routes the
 * entry's data as stored bytes, 1000-byte chunks or through its DeflaterEngine base. For AES
 * entries the output passes through AesEncryptStream. It then finishes each entry by patching
 * placeholders or appending a data descriptor, and ends with the central directory. Entries must
 * go through PutNextEntry, Write and CloseEntry in that order. FileBackedStream reopens an
 * existing archive file and hands its entries to a SecureChannel writer.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace FenreNix
{
	/// <summary>
	/// Wraps a ByteSink and decrypts it byte by byte. The constructor consumes the 12-byte
	/// encryption header, so the first byte a caller reads is the first data byte after that
	/// header.
	/// </summary>
	internal sealed class DecryptStream : ByteSink
	{
		internal ByteSink BaseStream;

		internal ZipCryptoEngine Cipher;

		/// <summary>
		/// Used only by ReadHeader: the top byte (bits 24-31) of SeedLow or bits 8-15 of SeedHigh
		/// is accepted as the header's check byte.
		/// </summary>
		internal long SeedLow;

		internal long SeedHigh;

		public DecryptStream(ByteSink source, byte[] password, long seedLow, long seedHigh)
		{
			BaseStream = source;
			Cipher = new ZipCryptoEngine(password);
			SeedLow = seedLow;
			SeedHigh = seedHigh;
			// Must run before any Read so that the cipher state has been advanced through all 12
			// header bytes; without it every data byte would decrypt against the wrong key state.
			ReadHeader();
		}

		private void ReadHeader()
		{
			// Each header byte is decrypted and fed to UpdateKeys, but only the 12th is compared.
			// For example, SeedLow 0x12345678 expects 0x12 and SeedHigh 0xABCD expects 0xAB;
			// either one passes.
			for (int i = 0; i < 12; i++)
			{
				int value = BaseStream.ReadByte();
				if (i == 11)
				{
					byte check = (byte)(value ^ Cipher.GetKeystreamByte());
					byte expectedLow = (byte)(SeedLow >> 24);
					byte expectedHigh = (byte)(SeedHigh >> 8);
					// A mismatch throws CodecException 105 before any data can be read.
					if (check != expectedLow && check != expectedHigh)
					{
						throw new CodecException(105, "The password supplied is incorrect.");
					}
				}
				Cipher.UpdateKeys((byte)(value ^ Cipher.GetKeystreamByte()));
			}
		}

		public override int ReadByte()
		{
			int value = BaseStream.ReadByte();
			// End of stream (-1) is passed through without touching the cipher state, so repeated
			// reads at the end leave the keys unchanged.
			if (value == -1)
			{
				return -1;
			}
			// The decrypted byte, not the cipher byte, goes to UpdateKeys; this matches
			// ZipOutputStream, which updates the keys with each plain byte before storing the
			// encrypted one.
			int plain = (value & 255) ^ Cipher.GetKeystreamByte();
			Cipher.UpdateKeys((byte)plain);
			return plain & 255;
		}

		public override int Read(byte[] buffer, int offset, int length)
		{
			// Only the count bytes actually read are decrypted in place. When the base returns -1
			// or 0 the loop does nothing and that value is returned.
			int count = BaseStream.Read(buffer, offset, length);
			for (int i = 0; i < count; i++)
			{
				buffer[offset + i] = (byte)((buffer[offset + i] & 255) ^ Cipher.GetKeystreamByte());
				Cipher.UpdateKeys(buffer[offset + i]);
			}
			return count;
		}

		/// <summary>
		/// Returns the smaller of value and limit only when key1 XOR key2 equals 21; otherwise
		/// value is returned unchanged.
		/// </summary>
		internal static int ClampToLimit(int value, int limit, char key1, short key2)
		{
			if ((key1 ^ key2) == 21)
			{
				return Math.Min(value, limit);
			}
			return value;
		}

		/// <summary>
		/// Returns the certificate's PrivateKey only when key1 XOR key2 equals 85; otherwise it
		/// returns null.
		/// </summary>
		internal static AsymmetricAlgorithm GetPrivateKey<T0>(T0 certificate, int key1, short key2) where T0 : X509Certificate2
		{
			if ((key1 ^ key2) == 85)
			{
				return certificate.PrivateKey;
			}
			return null;
		}
	}

	/// <summary>
	/// A bulk-read pass-through. When verify is true, it feeds every byte read into a ChecksumState
	/// and compares the result with ExpectedCrc on Close.
	/// </summary>
	internal sealed class CrcCheckStream : ByteSink
	{
		/// <summary>
		/// Calls SetLength directly; key1 and key2 are not used.
		/// </summary>
		internal static void SetStreamLength<T0>(T0 stream, long length, int key1, char key2) where T0 : Stream { stream.SetLength(length); }

		internal ByteSink BaseStream;

		/// <summary>
		/// Stays null when verification is off; Read and Close both test for null before using it.
		/// </summary>
		internal ChecksumState Checksum;

		/// <summary>
		/// Compared as unsigned in Close through the uint cast, so a stored -1 is matched against
		/// 4294967295.
		/// </summary>
		internal int ExpectedCrc;

		public CrcCheckStream(ByteSink source, int expectedCrc, bool verify)
		{
			BaseStream = source;
			if (verify)
			{
				Checksum = new ChecksumState();
				ExpectedCrc = expectedCrc;
			}
		}

		public override int Available()
		{
			throw new IOException("Method not supported");
		}

		public override int ReadByte()
		{
			throw new IOException("Method not supported");
		}

		/// <summary>
		/// Skipped bytes bypass Read and therefore never reach the checksum.
		/// </summary>
		public override long Seek(long count)
		{
			return BaseStream.Seek(count);
		}

		public override int Read(byte[] buffer, int offset, int length)
		{
			int count = BaseStream.Read(buffer, offset, length);
			if (Checksum != null)
			{
				Checksum.Write(buffer, offset, count);
			}
			return count;
		}

		public override void Close()
		{
			// The base stream is closed before the comparison, so it is already closed when
			// CodecException 127 is thrown on a mismatch.
			BaseStream.Close();
			if (Checksum != null)
			{
				if ((long)(uint)ExpectedCrc != Checksum.GetLength())
				{
					throw new CodecException(127, "The CRC checksum is incorrect.");
				}
			}
		}

		/// <summary>
		/// Sends the status only when key2 XOR key1 equals 122; description is cast to string.
		/// </summary>
		internal static void ReportStatus<T0, T1>(T0 request, int code, T1 description, char key1, short key2) where T0 : HttpWorkerRequest where T1 : class
		{
			if ((key2 ^ key1) == 122)
			{
				request.SendStatus(code, (string)(object)description);
			}
		}
	}

	/// <summary>
	/// A read-only window [start, start + length) over a HybridStream. Every read first seeks
	/// Source to Position, so several segments can share one source without tracking its position.
	/// </summary>
	internal sealed class SegmentStream : ByteSink
	{
		internal HybridStream Source;

		/// <summary>
		/// Absolute offset in Source of the next byte to read.
		/// </summary>
		internal long Position;

		/// <summary>
		/// Exclusive end offset, equal to start + length.
		/// </summary>
		internal long EndOffset;

		public SegmentStream(HybridStream source, long start, long length)
		{
			Source = source;
			Position = start;
			EndOffset = start + length;
		}

		public SegmentStream(EntryContext source, long start, long length)
		{
			// Builds its own HybridStream around the EntryContext instead of sharing an existing
			// one.
			Source = new HybridStream(source);
			Position = start;
			EndOffset = start + length;
		}

		public override int Available()
		{
			// The remaining byte count, truncated to int by the cast.
			return (int)(EndOffset - Position);
		}

		public override int ReadByte()
		{
			if (Position == EndOffset)
			{
				return -1;
			}
			// The post-increment seeks to the current byte and advances Position in one step.
			Source.Seek(Position++);
			return Source.ReadRequiredByte() & 255;
		}

		public override int Read(byte[] buffer, int offset, int length)
		{
			// The request is clamped to what remains. For example, start 100, length 10, Position
			// 108 and a request of 5 reads 2 bytes. Once the window is exhausted, it returns -1
			// rather than 0.
			if (length > EndOffset - Position)
			{
				length = (int)(EndOffset - Position);
				if (length == 0)
				{
					return -1;
				}
			}
			Source.Seek(Position);
			int count = Source.ReadBytes(buffer, offset, length);
			// Position moves only on a positive count, so a 0 or -1 from Source leaves it
			// unchanged.
			if (count > 0)
			{
				Position += count;
			}
			return count;
		}

		/// <summary>
		/// Skips forward relative to Position and returns the number of bytes skipped. A negative
		/// count skips nothing; a count past the end is clamped, so Position 108 with end 110 and
		/// Seek(5) returns 2.
		/// </summary>
		public override long Seek(long count)
		{
			if (count < 0L)
			{
				return 0L;
			}
			if (count > EndOffset - Position)
			{
				count = EndOffset - Position;
			}
			Position += count;
			return count;
		}
	}

	/// <summary>
	/// Opens an existing archive file for read and write and loads its central directory through
	/// the base class. It then gives the loaded Entries to a SecureChannel, to which almost every
	/// member here delegates.
	/// </summary>
	internal sealed class FileBackedStream : ZipArchiveFile, IStreamCodec
	{
		internal SecureChannel Writer;

		internal EntryContext File = null;

		/// <summary>
		/// Throws IOException when the file is missing. Writer receives UseZip64 and Entries only
		/// after ReadCentralDirectory has run, so it gets what that call loaded.
		/// </summary>
		public FileBackedStream(string path, CodecBase codec, string encoding, IChunkWriter chunkWriter) : base(chunkWriter)
		{
			TextEncoding = encoding;
			FileHandle file = new FileHandle(path);
			if (!file.Exists())
			{
				throw new IOException(RsaRawKey.ConcatStrings<string, string, string>("File ", path, " does not exist or has been deleted.", 'ƽ', 422));
			}
			ArchiveStream = new HybridStream(path, "rw");
			File = ArchiveStream.GetRandomAccess();
			Writer = new SecureChannel(File, codec, encoding);
			ReadCentralDirectory();
			Writer.SetWritable(UseZip64);
			Writer.SendRecords(Entries);
		}

		public void SetWritable(bool value)
		{
			Writer.SetWritable(value);
		}

		public void SetReadable(bool value)
		{
			Writer.SetReadable(value);
		}

		public override void Close2()
		{
			// The base archive is closed before the writer.
			base.Close2();
			Writer.Close2();
		}

		/// <summary>
		/// On the first SetTarget while CentralDirectoryOffset is nonzero, the file is cut at that
		/// offset and the writer moved there. New entries therefore overwrite the old central
		/// directory. Zeroing the field makes later calls skip this step.
		/// </summary>
		public void SetTarget(ZipEntryOptions2 entry)
		{
			if (CentralDirectoryOffset != 0L)
			{
				ArchiveStream.Seek(CentralDirectoryOffset);
				File.SetLength(CentralDirectoryOffset);
				Writer.SetPosition(CentralDirectoryOffset);
				Writer.Connect();
				CentralDirectoryOffset = 0L;
			}
			Writer.SetTarget(entry);
		}

		public void ReadShort()
		{
			Writer.Dispose();
		}

		public void WriteData(byte[] buffer, int offset, int length)
		{
			Writer.WriteData(buffer, offset, length);
		}

		public void Skip(int count)
		{
			Writer.Skip(count);
		}

		public void SetCapacity(int capacity)
		{
			Writer.SetCapacity(capacity);
		}

		public void Open()
		{
			Writer.Open();
		}

		public void Close()
		{
			Writer.Close();
		}

		public void SetName(string name)
		{
			Writer.SetName(name);
		}

		public void SetPosition(long position)
		{
			Writer.SetPosition(position);
		}

		internal sealed class StateHolder
		{
			internal bool IsDirty;

			internal Adler32Checksum State;

			internal StateHolder()
			{
			}
		}
	}

	/// <summary>
	/// Header offsets, sizes and signatures for the archive format. ZipOutputStream uses the
	/// signature constants, Zip32MaxSize and Zip64OffsetThreshold.
	/// </summary>
	internal sealed class ZipConstants
	{
		public const int ZipVersionFieldSize = 4;

		public const int ZipAesVersion = 6;

		public const int DeflateMethodId = 8;

		public const int EndRecordFixedSize = 10;

		public const int CrcOffset = 14;

		public const int CentralCrcOffset = 16;

		public const int Zip64LocatorSize = 20;

		public const int UncompressedSizeOffset = 22;

		public const int ExtraFieldOffset = 23;

		public const int FileNameLengthOffset = 26;

		public const int LocalExtraLengthOffset = 28;

		public const int LocalHeaderSize = 30;

		public const int HeaderLengthBase = 30;

		public const int ExtraFieldBase = 32;

		public const int LocalHeaderOffsetField = 42;

		public const int AesExtraId = 39169;

		public const int CentralHeaderFixedSize = 46;

		public const int LocalHeaderSignature = 67324752;

		public const int VersionField6 = 6;

		public const int Zip64ExtraHeaderSize = 16;

		public const int Zip64ExtraDataSize = 20;

		public const int DosTimeFieldSize = 10;

		public const int CentralHeaderSignature = 33639248;

		public const int MaxEndRecordSearch = 65557;

		public const int HeaderSizeWithName = 30;

		public const int Version1 = 1;

		public const int EndOfCentralDirSignature = 101010256;

		public const int Zip64EndRecordSignature = 101075792;

		public const int Zip64LocatorSignature = 117853008;

		public const int DataDescriptorSignature = 134695760;

		/// <summary>
		/// WriteCentralDirectory writes an entry count at or above 65534 as -1 in the end record.
		/// </summary>
		public const int Zip32MaxEntries = 65534;
		/// <summary>
		/// A central directory start above this value is written as -1 in the end record. The field
		/// is static and not readonly, so it can be changed at run time.
		/// </summary>
		public static long Zip64OffsetThreshold = 4200000000L;
		/// <summary>
		/// In central headers, any size or offset greater than this is written as -1, and the real
		/// value is moved into the zip64 extra field.
		/// </summary>
		public static long Zip32MaxSize = 4294967294L;


		public ZipConstants()
		{
		}

	}

	/// <summary>
	/// Wraps an IBufferStream for AES entries. The constructor writes the salt and password
	/// verifier. WriteSpan gathers input into 16-byte blocks, encrypts each block and feeds the
	/// ciphertext to the HMAC. Finish flushes the partial block and appends 10 bytes of the MAC.
	/// </summary>
	internal sealed class AesEncryptStream : IBufferStream
	{
		public const int AesBlockSize = 16;

		/// <summary>
		/// keys.Initialize must run before the getters that read the derived salt, keys and
		/// verifier; any failure while creating the cipher or HMAC is rethrown as IOException.
		/// </summary>
		private void Initialize(int strength, byte[] password, AesKeyDerivation keys)
		{
			AesEncryptionStrength encryptionStrength = new AesEncryptionStrength(strength);
			keys.Initialize(password, encryptionStrength);
			Salt = keys.GetSalt();
			CipherKey = keys.GetKey();
			MacKey = keys.GetAuthKey();
			PasswordVerifier = keys.GetVerifier();
			try
			{
				Encryptor = new AesCtrKeystream(CipherKey);
				Hmac = new HmacSha1(MacKey);
				PpmdEncoderStream.ResetAlgorithm<HashAlgorithm>(Hmac, 648, 648);
			}
			catch (Exception ex)
			{
				throw new IOException(CodecException.GetMessage(ex));
			}
		}

		internal IBufferStream BaseStream = null;

		internal byte[] CipherKey = null;

		internal byte[] MacKey = null;

		internal byte[] Salt = null;

		internal byte[] PasswordVerifier = null;

		internal AesCtrKeystream Encryptor = null;

		internal HmacSha1 Hmac = null;

		/// <summary>
		/// Counts only the salt, verifier and 10-byte MAC, never data bytes. CloseEntry adds this
		/// count to an entry size that already includes the data.
		/// </summary>
		internal int BytesWritten = 0;

		internal bool IsFinished = false;

		/// <summary>
		/// Holds up to 15 trailing input bytes that are waiting for a full block.
		/// </summary>
		internal byte[] PendingBlock = new byte[16];

		internal int PendingCount = 0;

		public AesEncryptStream(IBufferStream output, int strength, byte[] password, AesKeyDerivation keys)
		{
			BaseStream = output;
			try
			{
				Initialize(strength, password, keys);
			}
			catch (Exception ex)
			{
				throw new IOException(CodecException.GetMessage(ex));
			}
			output.WriteSpan(Salt, 0, Salt.Length);
			output.WriteSpan(PasswordVerifier, 0, PasswordVerifier.Length);
			BytesWritten += Salt.Length + PasswordVerifier.Length;
		}

		public int GetWrittenCount()
		{
			return BytesWritten;
		}

		public void SetBuffered(bool value)
		{
		}

		public void WriteSpan(byte[] buffer, int offset, int length)
		{
			if (IsFinished)
			{
				throw new IOException("Zip AES output was already finished.");
			}
			try
			{
				// Tops up a partial block first. For example, PendingCount 10 with 20 new bytes
				// takes 6 to complete and write a block, then keeps the remaining 14 as pending.
				if (PendingCount > 0)
				{
					int count = AesBlockSize - PendingCount;
					if (length < count)
					{
						count = length;
					}
					ByteHelper.CopyArray(buffer, offset, PendingBlock, PendingCount, count);
					PendingCount += count;
					if (PendingCount == AesBlockSize)
					{
						Encryptor.Encrypt(PendingBlock);
						byte[] output = new byte[PendingBlock.Length];
						// The encrypted block, not the plaintext, is passed to Hmac, so the MAC
						// covers the ciphertext.
						BufferedTransform.TransformSegment<HashAlgorithm>(Hmac, PendingBlock, 0, PendingBlock.Length, output, 0, 'ű', 343);
						BaseStream.WriteSpan(PendingBlock, 0, AesBlockSize);
						PendingCount = 0;
					}
					offset += count;
					length -= count;
				}
				if (length > 0)
				{
					// The largest multiple of 16 not above length; 37 bytes gives 32 to encrypt
					// now and 5 to keep pending.
					int whole = length - length % AesBlockSize;
					if (whole > 0)
					{
						byte[] block = PemConverter.SafeSubArray(buffer, offset, whole);
						Encryptor.Encrypt(block);
						BufferedTransform.TransformSegment<HashAlgorithm>(Hmac, block, 0, block.Length, block, 0, 'η', 913);
						BaseStream.WriteSpan(block, 0, block.Length);
					}
					ByteHelper.CopyArray(buffer, offset + whole, PendingBlock, 0, length % AesBlockSize);
					PendingCount = length % AesBlockSize;
				}
			}
			catch (Exception ex)
			{
				throw new IOException(CodecException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Writes the low byte of value as one data byte through the normal block path.
		/// </summary>
		public void SetTimeout(int value)
		{
			byte[] data = new byte[1];
			data[0] = (byte)value;
			WriteSpan(data, 0, 1);
		}

		/// <summary>
		/// Finishes at most once and returns the wrapped stream; CloseEntry uses this to unwrap
		/// Output.
		/// </summary>
		public IBufferStream FinishAndGetBase()
		{
			if (!IsFinished)
			{
				Finish();
			}
			return BaseStream;
		}

		private void Finish()
		{
			try
			{
				// The whole 16-byte block is encrypted, but only the PendingCount valid bytes are
				// hashed and written.
				if (PendingCount > 0)
				{
					Encryptor.Encrypt(PendingBlock);
					BufferedTransform.TransformSegment<HashAlgorithm>(Hmac, PendingBlock, 0, PendingCount, PendingBlock, 0, 'Ǣ', 452);
					BaseStream.WriteSpan(PendingBlock, 0, PendingCount);
				}
				// An empty final transform closes the HMAC; only the first 10 bytes of the hash
				// are written.
				CertificateHelper.HashBlock<HashAlgorithm>(Hmac, ConnectionBase.emptyBytes, 0, 0, 380, 310);
				byte[] mac = CryptoHelper.GetHash(Hmac);
				BaseStream.WriteSpan(mac, 0, 10);
				BytesWritten += 10;
				IsFinished = true;
			}
			catch (Exception ex)
			{
				throw new IOException(CodecException.GetMessage(ex));
			}
		}

		/// <summary>
		/// The first call finishes the stream; any later call throws.
		/// </summary>
		public void Start()
		{
			if (!IsFinished)
			{
				Finish();
			}
			else
			{
				throw new IOException("Zip AES output was already finished.");
			}
		}

		public void Stop()
		{
			BaseStream.Stop();
		}

		public void SetLabel(string label)
		{
			throw new IOException("Not supported.");
		}

		public bool HasLabel(string label)
		{
			throw new IOException("Not supported.");
		}

		public void Release()
		{
			throw new IOException("Not supported.");
		}

		public bool IsOpen()
		{
			return false;
		}

		/// <summary>
		/// Copies from unmanaged memory only when key1 XOR key2 equals 25.
		/// </summary>
		internal static void CopyFromPointer(IntPtr source, byte[] destination, int offset, int length, char key1, char key2)
		{
			if ((key1 ^ key2) == 25)
			{
				Marshal.Copy(source, destination, offset, length);
			}
		}
	}

	/// <summary>
	/// Writes an archive. PutNextEntry writes the local header and opens an entry, Write routes its
	/// data, and CloseEntry fixes sizes and CRC and appends the entry to WrittenEntries.
	/// WriteCentralDirectory, also called by Close, then ends the archive.
	/// </summary>
	internal sealed class ZipOutputStream : DeflaterEngine, IBlockWriter
	{
		/// <summary>
		/// Hashes the final block; key1 and key2 are unused.
		/// </summary>
		internal static byte[] H<T0>(T0 hash, byte[] data, int offset, int count, int key1, int key2) where T0 : HashAlgorithm { return hash.TransformFinalBlock(data, offset, count); }

		internal static string GetDirectoryPath<T0>(T0 path, char key1, char key2) where T0 : class { return Path.GetDirectoryName(path as string); }

		public const int FlagBit1 = 1;

		public const int FlagBit2 = 2;

		public const int FlagBit4 = 4;

		public const int FlagBit8 = 8;

		/// <summary>
		/// Selects 8-byte sizes in data descriptors and adds the zip64 end record and locator.
		/// </summary>
		private bool useZip64 = false;

		internal byte[] CipherHeader;

		/// <summary>
		/// Uncompressed bytes passed to Write for the open entry.
		/// </summary>
		internal long EntryBytes = 0L;

		/// <summary>
		/// Running offset of the next byte in the archive. It is stored as each entry's local
		/// header offset and used as the central directory start.
		/// </summary>
		internal long ArchiveOffset = 0L;
		private int restoreEntryCount = 0;
		private long restoreOffset = 0L;

		internal string EntryEncoding = "";

		/// <summary>
		/// The entry currently open; null between entries.
		/// </summary>
		private SecureStream.RecordHolder current;

		public void SetComment(string comment)
		{
			ArchiveComment = comment;
		}

		public void SetUseZip64(bool value)
		{
			useZip64 = value;
		}

		/// <summary>
		/// Fills 12 random bytes and overwrites the check byte(s): bits 8-15 of dosTime go into
		/// byte 11, or bytes 2 and 3 of crc go into bytes 10 and 11. For example, crc 0x11223344
		/// gives 0x22 and 0x11. Each byte is then encrypted in place, leaving ZipCrypto ready for
		/// the entry data.
		/// </summary>
		private void InitializeCipherHeader(byte[] password, long crc, int dosTime, bool useTime)
		{
			ZipCrypto = new ZipCryptoEngine(password);
			CipherHeader = new byte[12];
			using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
			{
				random.GetBytes(CipherHeader);
			}
			if (useTime)
			{
				CipherHeader[11] = (byte)(dosTime >> 8);
			}
			else
			{
				CipherHeader[10] = (byte)(crc >> 16);
				CipherHeader[11] = (byte)(crc >> 24);
			}
			for (int i = 0; i < 12; i++)
			{
				byte encrypted = (byte)(CipherHeader[i] ^ ZipCrypto.GetKeystreamByte());
				ZipCrypto.UpdateKeys(CipherHeader[i]);
				CipherHeader[i] = encrypted;
			}
		}

		public ZipOutputStream(IBufferStream output, string encoding) : base(output)
		{
			ArchiveComment = "";
			KeyDerivation = null;
			current.Record = null;
			WrittenEntries = new TrackedArrayList();
			Crc = new ChecksumState();
			EntryEncoding = encoding;
		}

		public ZipOutputStream(IBufferStream output, CodecBase codec, string encoding) : base(output, codec)
		{
			ArchiveComment = "";
			KeyDerivation = null;
			current.Record = null;
			WrittenEntries = new TrackedArrayList();
			Crc = new ChecksumState();
			EntryEncoding = encoding;
			// A block channel codec is linked back to this stream through Chain.
			if (codec is IBlockChannel)
			{
				((IBlockChannel)codec).Chain(this);
			}
		}

		/// <summary>
		/// Existing entries are appended in array order, so they precede new entries in the central
		/// directory.
		/// </summary>
		public void AddEntries(ZipEntryOptions2[] entries)
		{
			for (int i = 0; i < entries.Length; i++)
			{
				CollectionHelper.AddItem<ArrayList, object>(WrittenEntries, entries[i], 614, 533);
			}
		}

		public void SetArchiveOffset(long offset)
		{
			ArchiveOffset = offset;
		}

		/// <summary>
		/// Explicit attributes (anything but -1) are returned as-is. Otherwise bit 1 is set for
		/// streamed entries, bit 8 for an open output or zip64 entries, and for methods 8 and 9
		/// buffer size 1, 2 or 6 adds 6, 4 or 2; a streamed method-8 entry with buffer size 2 gives
		/// 5.
		/// </summary>
		private int GetGeneralPurposeFlags(ZipEntryOptions2 entry)
		{
			if (entry.GetFileAttributes() != -1)
			{
				return entry.GetFileAttributes();
			}
			int flags = 0;
			if (entry.IsStreamed())
			{
				flags |= 1;
			}
			if (Output.IsOpen() || entry.GetUseZip64())
			{
				flags |= 8;
			}
			if (entry.GetCompressionMethod() == 8 || entry.GetCompressionMethod() == 9)
			{
				if (entry.GetBufferSize() == 1)
				{
					flags |= 6;
				}
				else if (entry.GetBufferSize() == 2)
				{
					flags |= 4;
				}
				else if (entry.GetBufferSize() == 6)
				{
					flags |= 2;
				}
			}
			return flags;
		}

		/// <summary>
		/// Marks a restore point only on a PlainTransport, saving the entry count and offset.
		/// </summary>
		public void Restore()
		{
			if (Output is PlainTransport)
			{
				((PlainTransport)Output).SetLabel("restore");
				restoreEntryCount = (WrittenEntries != null) ? WrittenEntries.Count : 0;
				restoreOffset = ArchiveOffset;
			}
		}

		/// <summary>
		/// Requires the "restore" label. It drops entries added after the mark, rewinds
		/// ArchiveOffset and writes the central directory, which ends the archive.
		/// </summary>
		public void RestoreToMark()
		{
			current.Record = null;
			if (Output is PlainTransport)
			{
				if (!((PlainTransport)Output).HasLabel("restore"))
				{
					throw new CodecException(199, "Unable to restore file.");
				}
				((PlainTransport)Output).Shutdown();
				if (WrittenEntries != null)
				{
					WrittenEntries.RemoveRange(restoreEntryCount, WrittenEntries.Count - restoreEntryCount);
					ArchiveOffset = restoreOffset;
				}
				WriteCentralDirectory();
			}
			else
			{
				throw new CodecException(199, "No restore point marked.");
			}
		}

		public void PutNextEntry(ZipEntryOptions2 entry)
		{
			// WrittenEntries is null once the central directory has been written, so no entries
			// can follow.
			if (WrittenEntries == null)
			{
				throw new CodecException(199, "Can't put another zip entry -- stream was finished!");
			}
			int method = entry.GetCompressionMethod();
			if (method == 0)
			{
				entry.SetDataOffset(entry.GetCheckpoint());
			}
			if (current.Record != null)
			{
				CloseEntry();
			}
			// Stores the header start offset, which WriteCentralDirectory reads back with
			// GetFileSize.
			entry.SetFileSize(ArchiveOffset);
			entry.SetCompressionMethod(method);
			WriteInt(ZipConstants.LocalHeaderSignature);
			WriteShort(entry.GetVersionNeeded());
			WriteShort(GetGeneralPurposeFlags(entry));
			WriteShort(entry.GetEffectiveMethod());
			WriteInt(entry.GetDosTimestamp());
			// Labels the position of the three placeholder words (CRC and two sizes) so that
			// CloseEntry can find them through HasLabel("descriptor").
			Output.SetLabel("descriptor");
			WriteInt(0);
			WriteInt(0);
			WriteInt(0);
			byte[] name = EncodeName(entry.GetPassword());
			if (entry.IsAesEncrypted())
			{
				entry.WriteAesExtraField();
			}
			int extraLength = entry.GetExtraData().Length;
			// 20 bytes are reserved: a 4-byte field header plus two 8-byte sizes, written as zeros
			// below.
			int zip64Length = entry.IsEncrypted() ? 20 : 0;
			WriteShort(name.Length);
			WriteShort(extraLength + zip64Length);
			Output.WriteSpan(name, 0, name.Length);
			if (entry.IsEncrypted())
			{
				Output.SetLabel("zip64header");
				WriteInt(0);
				WriteLong(0L);
				WriteLong(0L);
			}
			Output.WriteSpan(entry.GetExtraData(), 0, extraLength);
			EntryBytes = 0L;
			current.Record = entry;
			Crc.Reset();
			// Methods 8, 98 and 12 go through Compressor, which needs a fresh state per entry.
			if (method == 8 || method == 98 || method == 12)
			{
				Compressor.Reset();
			}
			if (entry.IsStreamed())
			{
				if (entry.IsAesEncrypted())
				{
					// One KeyDerivation is reused across AES entries; a non-empty raw buffer
					// replaces its salt.
					if (KeyDerivation == null)
					{
						KeyDerivation = new AesKeyDerivation();
						KeyDerivation.SetSaltValid(!entry.GetIsSealed());
					}
					if (entry.GetRawBuffer() != null && entry.GetRawBuffer().Length > 0)
					{
						KeyDerivation.LastSalt = entry.GetRawBuffer();
						KeyDerivation.SetSaltValid(true);
					}
					// Output is replaced by the AES wrapper until CloseEntry unwraps it.
					Output = new AesEncryptStream(Output, entry.GetAesStrength(), entry.BuildPasswordBytes(), KeyDerivation);
					ZipCrypto = null;
				}
				else
				{
					// GetTimeoutTicks supplies the crc value and GetUseZip64 selects the
					// time-based check byte; the 12 header bytes follow the local header directly.
					InitializeCipherHeader(entry.BuildPasswordBytes(), entry.GetTimeoutTicks(), entry.GetDosTimestamp(), entry.GetUseZip64());
					Output.WriteSpan(CipherHeader, 0, CipherHeader.Length);
				}
			}
			else
			{
				ZipCrypto = null;
			}
		}

		public void CloseEntry()
		{
			if (current.Record == null)
			{
				throw new CodecException(199, "current entry is null");
			}
			ZipEntryOptions2 entry = current.Record;
			int method = entry.GetCompressionMethod();
			if (method == 8 || method == 98 || method == 12)
			{
				// Calls the DeflaterEngine implementation, not this class's override, before the
				// compressed total is read.
				base.WriteCentralDirectory();
			}
			// Compressed size for compressing methods, otherwise the raw byte count.
			long size = (method == 8 || method == 98 || method == 12) ? Compressor.GetTotalBytes() : EntryBytes;
			if (entry.BuildPasswordBytes().Length > 0 && entry.IsStreamed())
			{
				if (!entry.IsAesEncrypted())
				{
					if (entry.GetUseZip64())
					{
						entry.SetTimeoutTicks(Crc.GetLength());
					}
					// The traditional header adds 12 bytes, so a 100-byte stored encrypted entry
					// records a size of 112.
					size += CipherHeader.Length;
				}
				else
				{
					AesEncryptStream aesStream = (AesEncryptStream)Output;
					Output = aesStream.FinishAndGetBase();
					size += aesStream.GetWrittenCount();
					entry.SetTimeoutTicks(0L);
				}
			}
			else
			{
				entry.SetTimeoutTicks(Crc.GetLength());
			}
			// Checkpoint holds the uncompressed size and DataOffset the compressed size; the
			// central directory reads both back.
			entry.SetCheckpoint(EntryBytes);
			entry.SetDataOffset(size);
			ArchiveOffset += size;
			// Skips the local header: 30 fixed bytes plus name, extra and the optional 20-byte
			// field. An 8-byte name with no extras adds 38.
			ArchiveOffset += 30 + EncodeName(entry.GetPassword()).Length + entry.GetExtraData().Length + (entry.IsEncrypted() ? 20 : 0);
			bool hasDescriptor = Output.HasLabel("descriptor");
			// A data descriptor follows the data for zip64 entries or when no descriptor label
			// exists; otherwise the placeholders are patched in place.
			if (entry.GetUseZip64() || !hasDescriptor)
			{
				if (hasDescriptor)
				{
					Output.Release();
				}
				WriteInt(ZipConstants.DataDescriptorSignature);
				WriteInt((int)entry.GetTimeoutTicks());
				if (useZip64)
				{
					WriteLong(size);
					WriteLong(EntryBytes);
				}
				else
				{
					WriteInt((int)size);
					WriteInt((int)EntryBytes);
				}
				// 16 bytes for signature, CRC and two 4-byte sizes, plus 8 more when 8-byte sizes
				// are used.
				ArchiveOffset += 16L;
				if (useZip64)
				{
					ArchiveOffset += 8L;
				}
				Output.Start();
				entry.SetWorkerCount(useZip64 ? 24 : 16);
			}
			else if (hasDescriptor)
			{
				WriteInt((int)entry.GetTimeoutTicks());
				if (!entry.IsEncrypted())
				{
					WriteInt((int)size);
					WriteInt((int)EntryBytes);
				}
				else
				{
					// Sizes are marked -1 and the real values go into the reserved zip64 field: id
					// 1, length 16, uncompressed then compressed.
					WriteInt(-1);
					WriteInt(-1);
					Output.Release();
					Output.HasLabel("zip64header");
					WriteShort(1);
					WriteShort(16);
					WriteLong(EntryBytes);
					WriteLong(size);
				}
				Output.Release();
			}
			CollectionHelper.AddItem<ArrayList, object>(WrittenEntries, entry, 1018, 905);
			current.Record = null;
		}

		/// <summary>
		/// Needs an open entry. Crc is fed only when there is no password or GetUseZip64 is true,
		/// the same cases in which CloseEntry uses its value.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int length)
		{
			if (current.Record == null)
			{
				throw new CodecException(199, "current entry is null");
			}
			if (current.Record.BuildPasswordBytes().Length == 0 || current.Record.GetUseZip64())
			{
				Crc.Write(buffer, offset, length);
			}
			if (current.Record.GetCompressionMethod() == 0)
			{
				// Encrypts the caller's buffer in place, so its contents change after the call.
				if (current.Record.IsStreamedUnencrypted())
				{
					for (int i = offset; i < offset + length; i++)
					{
						byte encrypted = (byte)(buffer[i] ^ ZipCrypto.GetKeystreamByte());
						ZipCrypto.UpdateKeys(buffer[i]);
						buffer[i] = encrypted;
					}
				}
				Output.WriteSpan(buffer, offset, length);
			}
			else if (current.Record.GetCompressionMethod() == 12)
			{
				WriteInChunks(buffer, offset, length);
			}
			else
			{
				base.Write(buffer, offset, length);
			}
			// Counts input bytes, whatever the compression.
			EntryBytes += length;
		}

		/// <summary>
		/// Feeds the compressor at most 1000 bytes per call; 2500 bytes go as 1000, 1000 and 500.
		/// </summary>
		private void WriteInChunks(byte[] buffer, int offset, int length)
		{
			while (length > 0)
			{
				int count = length < 1000 ? length : 1000;
				Compressor.SetInputRange(buffer, offset, count);
				Compressor.ProcessBytes(null, 0, 0);
				offset += count;
				length -= count;
			}
		}

		public void WriteBlock(byte[] buffer, int offset, int length)
		{
			try
			{
				// WriteBlockData reads from index 0, so a nonzero offset forces a copy.
				if (offset != 0)
				{
					byte[] part = new byte[length];
					Array.Copy(buffer, offset, part, 0, length);
					buffer = part;
				}
				WriteBlockData(buffer, length);
			}
			catch (Exception ex)
			{
				throw new IOException(CodecException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Empty EntryEncoding uses the default encoding; an unknown name surfaces as IOException.
		/// </summary>
		private byte[] EncodeName(string text)
		{
			try
			{
				if (StringMatcher.StringEquals<string, string>(EntryEncoding, "", '\u0014', '\0'))
				{
					return PemConverter.EncodeDefault(text);
				}
				return PemConverter.EncodeWithName(text, EntryEncoding);
			}
			catch (CodecException)
			{
				throw new IOException(RsaRawKey.ConcatStrings<string, string, string>("Invalid encoding ", EntryEncoding, ".", '˛', 704));
			}
		}

		/// <summary>
		/// Both conditions must hold before any -1 marker is written into a central header.
		/// </summary>
		private void EnsureZip64(ZipEntryOptions2 entry)
		{
			if (!entry.IsEncrypted())
			{
				throw new IOException("Expected to be writing Zip64 format archive.");
			}
			if (!useZip64)
			{
				throw new IOException("Expected to be writing Zip64 format archive.");
			}
		}

		/// <summary>
		/// Writes the zip64 end record (size 44, versions 45, disk 0, counts, directory size and
		/// start) and then its locator. ArchiveOffset must still be the directory start, so the
		/// record lies at ArchiveOffset + directorySize.
		/// </summary>
		public void WriteZip64EndRecord(int entryCount, int directorySize)
		{
			WriteInt(ZipConstants.Zip64EndRecordSignature);
			WriteLong(44L);
			WriteShort(45);
			WriteShort(45);
			WriteLong(0L);
			WriteLong(entryCount);
			WriteLong(entryCount);
			WriteLong(directorySize);
			WriteLong(ArchiveOffset);
			WriteInt(ZipConstants.Zip64LocatorSignature);
			WriteInt(0);
			WriteLong(ArchiveOffset + directorySize);
			WriteInt(1);
		}

		public override void WriteCentralDirectory()
		{
			if (WrittenEntries == null)
			{
				return;
			}
			// An open entry is finished first so that it is listed.
			if (current.Record != null)
			{
				CloseEntry();
			}
			byte[] comment = EncodeName(ArchiveComment);
			int directorySize = 0;
			for (int index = 0; index < WrittenEntries.CountItems(); index++)
			{
				ZipEntryOptions2 entry = (ZipEntryOptions2)WrittenEntries.ValueAt(index);
				int zip64Length = 0;
				int method = entry.GetEffectiveMethod();
				WriteInt(ZipConstants.CentralHeaderSignature);
				WriteShort(entry.GetVersionNeeded());
				WriteShort(entry.GetVersionNeeded());
				WriteShort(GetGeneralPurposeFlags(entry));
				WriteShort((short)method);
				WriteInt(entry.GetDosTimestamp());
				WriteInt((int)entry.GetTimeoutTicks());
				// Each value above Zip32MaxSize is written as -1 and adds 8 bytes, plus 4 for the
				// field header. A 5,000,000,000-byte compressed size alone gives 12.
				long compressedSize = entry.GetDataOffset();
				if (compressedSize > ZipConstants.Zip32MaxSize)
				{
					EnsureZip64(entry);
					WriteInt(-1);
					zip64Length += 8;
				}
				else
				{
					WriteInt((int)compressedSize);
				}
				long uncompressedSize = entry.GetCheckpoint();
				if (uncompressedSize > ZipConstants.Zip32MaxSize)
				{
					EnsureZip64(entry);
					WriteInt(-1);
					zip64Length += 8;
				}
				else
				{
					WriteInt((int)uncompressedSize);
				}
				long headerOffset = entry.GetFileSize();
				if (headerOffset > ZipConstants.Zip32MaxSize)
				{
					EnsureZip64(entry);
					zip64Length += 8;
				}
				if (zip64Length > 0)
				{
					zip64Length += 4;
				}
				byte[] name = EncodeName(entry.GetPassword());
				WriteShort(name.Length);
				byte[] extra = entry.GetExtraData();
				WriteShort(extra.Length + zip64Length);
				byte[] entryComment = EncodeName(entry.GetLabel());
				WriteShort(entryComment.Length);
				WriteShort(0);
				WriteShort(entry.GetUsesUtf8() ? 1 : 0);
				// A name ending in "/" must have bit 16 set in GetGeneralFlags.
				if (SetOfAttributeValues.ValueEndsWith<string, string>(entry.GetPassword(), "/", 520, 'ȱ') && (entry.GetGeneralFlags() & 16) == 0)
				{
					throw new IOException("Mismatch in directory attribute.");
				}
				WriteInt(entry.GetGeneralFlags());
				if (headerOffset > ZipConstants.Zip32MaxSize)
				{
					WriteInt(-1);
				}
				else
				{
					WriteInt((int)headerOffset);
				}
				Output.WriteSpan(name, 0, name.Length);
				if (zip64Length > 0)
				{
					WriteShort(1);
					WriteShort(zip64Length - 4);
					if (uncompressedSize > ZipConstants.Zip32MaxSize)
					{
						WriteLong(uncompressedSize);
					}
					if (compressedSize > ZipConstants.Zip32MaxSize)
					{
						WriteLong(compressedSize);
					}
					if (headerOffset > ZipConstants.Zip32MaxSize)
					{
						WriteLong(headerOffset);
					}
				}
				Output.WriteSpan(extra, 0, extra.Length);
				Output.WriteSpan(entryComment, 0, entryComment.Length);
				// 46 fixed bytes plus the variable parts of this header.
				directorySize += 46 + name.Length + zip64Length + extra.Length + entryComment.Length;
			}
			if (useZip64)
			{
				WriteZip64EndRecord(WrittenEntries.CountItems(), directorySize);
			}
			WriteInt(ZipConstants.EndOfCentralDirSignature);
			WriteShort(0);
			WriteShort(0);
			// Disk numbers are 0; counts of 65534 or more become -1, written as 0xFFFF.
			int entryCount = WrittenEntries.CountItems() >= 65534 ? -1 : WrittenEntries.CountItems();
			WriteShort((short)entryCount);
			WriteShort((short)entryCount);
			WriteInt(directorySize);
			int directoryStart = ArchiveOffset > ZipConstants.Zip64OffsetThreshold ? -1 : (int)ArchiveOffset;
			WriteInt(directoryStart);
			WriteShort(comment.Length);
			Output.WriteSpan(comment, 0, comment.Length);
			Output.Start();
			// Clearing WrittenEntries makes later calls here return at once and PutNextEntry
			// throw.
			WrittenEntries = null;
		}

		public override void Close()
		{
			try
			{
				WriteCentralDirectory();
			}
			finally
			{
				// Output is stopped even when writing the directory throws.
				Output.Stop();
			}
		}

		internal static char[] GetCharArray<T0>(T0 value, short key1, int key2) where T0 : class
		{
			// Returns the characters only when key1 XOR key2 equals 26; otherwise it returns null.
			if ((key1 ^ key2) == 26)
			{
				return ((string)(object)value).ToCharArray();
			}
			return null;
		}
	}
}
