/*
 * Writes a ZIP archive entry by entry over an IAuthTokenSource sink. PutNextEntry writes a local
 * header with zeroed CRC and size fields, and Write feeds entry data while counting bytes and
 * updating the CRC. CloseEntry then fills those fields by seeking back to the sink's "descriptor"
 * mark, or appends a data descriptor when it cannot. Offset tracks where the next local header
 * starts. Closed entries collect in Entries for WriteCentralDirectory, which writes the directory
 * and end records and then nulls Entries to mark the archive finished.
 */
namespace QuadeRix {
using MelmeTro.help.mft.pg_zip_writer_rst;
using MelmeTro;
using MelmeTro.help.mft;
using MelmeTro.DatabaseOps;
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Data.SqlClient;
using System.Management;

internal sealed class ZipOutput : ZipOutputBase, IChunkWriter2
{
		/// <summary>
		/// General purpose bit values; GetGeneralPurposeFlags builds the same bits from literals.
		/// </summary>
		public const int FlagEncrypted = 1;
		public const int FlagCompressionOption2 = 2;
		public const int FlagCompressionOption4 = 4;
		public const int FlagDataDescriptor = 8;
		public const int FlagUtf8 = 2048;
		private bool zip64;
		/// <summary>
		/// The 12 encrypted bytes written before a ZipCrypto entry's data; CloseEntry adds their
		/// length to the compressed size.
		/// </summary>
		internal byte[] encryptionHeader;
		private ArchiveEntry currentEntry;
		internal long EntryBytesWritten;
		/// <summary>
		/// File offset of the next local header, advanced by CloseEntry; WriteCentralDirectory
		/// writes it as the directory's start.
		/// </summary>
		internal long Offset;
		/// <summary>
		/// Entry count and Offset captured by MarkRestorePoint and put back by
		/// RollbackToRestorePoint.
		/// </summary>
		private int restoreEntryCount;
		private long restoreOffset;
		internal string EncodingName;
		private CDataMySqlProvider.ProviderInfo comment;
		public void SetComment(string text)
		{
			comment.Value = text;
		}
		public void SetZip64(bool enabled)
		{
			zip64 = enabled;
		}
		/// <summary>
		/// Fills 12 random bytes, then sets the check bytes. With useTime, byte 11 gets bits 8 to
		/// 15 of dosTime; otherwise bytes 10 and 11 get CRC bits 16 to 31. Example: crc 0x12345678
		/// gives byte 10 = 0x34 and byte 11 = 0x12. Each byte is then XORed with the key stream and
		/// the keys are updated with the plain byte, so Keys ends in the state the entry data
		/// continues from.
		/// </summary>
		private void InitEncryptionHeader(byte[] password, long crc, int dosTime, bool useTime)
		{
			base.Keys = new ZipCrypto(password);
			encryptionHeader = new byte[12];
			using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
			{
				random.GetBytes(encryptionHeader);
			}
			int index;
			byte encrypted;
			bool useCrc = !useTime;
			if (!useCrc)
			{
				encryptionHeader[11] = (byte)(dosTime >> 8);
			}
			else
			{
				encryptionHeader[10] = (byte)(crc >> 16);
				encryptionHeader[11] = (byte)(crc >> 24);
			}
			for (index = 0; index < 12; index++)
			{
				encrypted = (byte)(encryptionHeader[index] ^ base.Keys.GetKeyStreamByte());
				base.Keys.UpdateKeys(encryptionHeader[index]);
				encryptionHeader[index] = encrypted;
			}
		}
		public ZipOutput(IAuthTokenSource sink, string encodingName) : base(sink)
		{
			comment = new CDataMySqlProvider.ProviderInfo();
			zip64 = false;
			comment.Value = "";
			base.CryptoKeys = null;
			currentEntry = null;
			Entries = new ElementList();
			base.Crc = new Crc32();
			EntryBytesWritten = 0L;
			this.Offset = 0L;
			EncodingName = "";
			EncodingName = encodingName;
		}
		public ZipOutput(IAuthTokenSource sink, CompressionStreamBase compressor, string encodingName) : base(sink, compressor)
		{
			comment = new CDataMySqlProvider.ProviderInfo();
			zip64 = false;
			bool notChained;
			comment.Value = "";
			base.CryptoKeys = null;
			currentEntry = null;
			Entries = new ElementList();
			base.Crc = new Crc32();
			EntryBytesWritten = 0L;
			this.Offset = 0L;
			EncodingName = "";
			EncodingName = encodingName;
			// A compressor that accepts an output is pointed at this object, so its bytes come
			// back through WriteChunk.
			notChained = !(compressor is IChainedSink);
			if (!notChained)
			{
				((IChainedSink)compressor).SetOutput(this);
			}
		}
		/// <summary>
		/// Each entry goes into Entries through the same CollectState call CloseEntry uses, so
		/// WriteCentralDirectory lists it too.
		/// </summary>
		public void AddEntries(ArchiveEntry[] entries)
		{
			for (int index = 0; index < entries.Length; index++)
			{
				SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, entries[index], 853, 816);
			}
		}
		public void SetOffset(long offset)
		{
			this.Offset = offset;
		}
		/// <summary>
		/// A disk number other than -1 is returned unchanged as the flags. Otherwise bit 0 follows
		/// IsModified, and bit 11 is set for an encoding named UTF-8 or UTF8 in any case. For
		/// methods 8 and 9, level 1 sets bits 1 and 2, level 2 sets bit 2 and level 6 sets bit 1.
		/// Example: method 8, level 1, "utf-8", not modified, not locked, on a RestorableZipSink
		/// gives 2048 | 6 = 2054.
		/// </summary>
		private int GetGeneralPurposeFlags(ArchiveEntry entry)
		{
			int flags, result;
			bool notSet = entry.GetDiskNumber() == -1;
			if (!notSet)
			{
				result = entry.GetDiskNumber();
			}
			else
			{
				flags = 0;
				notSet = !entry.IsModified();
				if (!notSet)
				{
					flags |= 1;
				}
				// Bit 8 (data descriptor) is set when IsSeekable returns true; RestorableZipSink
				// always returns false and BufferedZipSink returns true only when it cannot seek.
				// It is set, too, for an entry that asks for a descriptor.
				notSet = !Sink.IsSeekable() && !entry.IsLocked();
				if (!notSet)
				{
					flags |= 8;
				}
				notSet = EncodingHelper.IsNullOrEmpty(EncodingName) || !(string.Equals(EncodingName, "UTF-8", System.StringComparison.OrdinalIgnoreCase) || string.Equals(EncodingName, "UTF8", System.StringComparison.OrdinalIgnoreCase));
				if (!notSet)
				{
					flags |= 2048;
				}
				notSet = entry.GetVersion() != 8 && !(entry.GetVersion() == 9);
				if (!notSet)
				{
					notSet = !(entry.GetCompressionLevel() == 1);
					if (!notSet)
					{
						flags |= 6;
					}
					else
					{
						notSet = !(entry.GetCompressionLevel() == 2);
						if (!notSet)
						{
							flags |= 4;
						}
						else
						{
							notSet = !(entry.GetCompressionLevel() == 6);
							if (!notSet)
							{
								flags |= 2;
							}
						}
					}
				}
				result = flags;
			}
			return result;
		}
		public void MarkRestorePoint()
		{
			bool notRestorable = !(Sink is RestorableZipSink);
			if (!notRestorable)
			{
				((RestorableZipSink)Sink).MarkRestorePoint("restore");
				// The count is 0 when the archive is already finished.
				restoreEntryCount = (Entries != null) ? Entries.GetCount() : 0;
				restoreOffset = this.Offset;
			}
		}
		/// <summary>
		/// Clears the open entry, seeks back to the last "restore" mark and writes the central
		/// directory from there, so entries written after the mark drop out of the file and of the
		/// list.
		/// </summary>
		public void RollbackToRestorePoint()
		{
			currentEntry = null;
			bool notRestorable = !(Sink is RestorableZipSink);
			if (!notRestorable)
			{
				bool restored = ((RestorableZipSink)Sink).RestoreTo("restore");
				if (!restored)
				{
					throw new ConnectionException(199, "Unable to restore file.");
				}
				((RestorableZipSink)Sink).CommitRestore();
				if (Entries != null)
				{
					// Example: 3 entries at the mark and 5 now removes indexes 3 and 4.
					Entries.RemoveRange(restoreEntryCount, Entries.GetCount() - restoreEntryCount);
					this.Offset = restoreOffset;
				}
				// Writes the directory from the restored position over the dropped entries' bytes;
				// if Entries was already null this returns without writing.
				this.WriteCentralDirectory();
			}
			else
			{
				throw new ConnectionException(199, "No restore point marked.");
			}
		}
		public void PutNextEntry(ArchiveEntry entry)
		{
			int method;
			byte[] nameBytes;
			int extraLength, zip64Length;
			// Entries is null once WriteCentralDirectory has run, so no entry can follow the
			// directory.
			if (Entries == null)
			{
				throw new ConnectionException(199, "Can't put another zip entry -- stream was finished!");
			}
			method = entry.GetVersion();
			// For method 0 the compressed size is set from the uncompressed size given up front.
			if (method == 0)
			{
				entry.SetCompressedSize(entry.GetUncompressedSize());
			}
			if (currentEntry != null)
			{
				CloseEntry();
			}
			// SetSize stores this local header offset; WriteCentralDirectory reads it back through
			// GetSize.
			entry.SetSize(this.Offset);
			entry.SetVersion(method);
			// Signature, GetAttributes, flags, GetEffectiveVersion and DOS time, which with the
			// fields below make the 30 fixed bytes CloseEntry counts.
			WriteInt(67324752);
			WriteShort(entry.GetAttributes());
			WriteShort(GetGeneralPurposeFlags(entry));
			WriteShort(entry.GetEffectiveVersion());
			WriteInt(entry.GetDosTime());
			// Marks the CRC and two size fields written as zeros below, so CloseEntry can seek
			// back and overwrite them.
			Sink.MarkRestorePoint("descriptor");
			WriteInt(0);
			WriteInt(0);
			WriteInt(0);
			nameBytes = EncodeName(entry.GetFileName());
			if (entry.IsAesEncrypted())
			{
				entry.WriteAesExtraData();
			}
			extraLength = entry.GetExtraData().Length;
			// Reserves 20 bytes for a zip64 extra field, a 4-byte header placeholder and two
			// 8-byte sizes, which CloseEntry fills in.
			zip64Length = entry.IsSealed() ? 20 : 0;
			WriteShort(nameBytes.Length);
			WriteShort(extraLength + zip64Length);
			Sink.Write(nameBytes, 0, nameBytes.Length);
			if (entry.IsSealed())
			{
				Sink.MarkRestorePoint("zip64header");
				WriteInt(0);
				WriteLong(0L);
				WriteLong(0L);
			}
			Sink.Write(entry.GetExtraData(), 0, extraLength);
			EntryBytesWritten = 0L;
			currentEntry = entry;
			base.Crc.Reset();
			// Only these methods pass through Compressor; CloseEntry tests the same three values.
			if (method == 8 || method == 98 || method == 12)
			{
				Compressor.Reset();
			}
			if (entry.IsModified())
			{
				if (entry.IsAesEncrypted())
				{
					if (base.CryptoKeys == null)
					{
						base.CryptoKeys = new CryptoSessionKeys();
						// Reuse lasts for one derivation, so only a salt that a password hash supplies
						// below is used again; every other entry gets a fresh salt.
						base.CryptoKeys.SetReuseSalt(!entry.HasDataDescriptor());
					}
					if (entry.GetPasswordHash() != null && entry.GetPasswordHash().Length > 0)
					{
						base.CryptoKeys.salt = entry.GetPasswordHash();
						base.CryptoKeys.SetReuseSalt(true);
					}
					// Sink is replaced by the AES stream for the rest of the entry; CloseEntry
					// casts it back and restores the inner sink.
					Sink = new ZipAesOutputStream(Sink, entry.GetEncryptionStrength(), entry.DeriveKey(), base.CryptoKeys);
					base.Keys = null;
				}
				else
				{
					// The check bytes use the DOS time when IsLocked, else the CRC, which must
					// then be known before any data is written.
					InitEncryptionHeader(entry.DeriveKey(), entry.GetCrc(), entry.GetDosTime(), entry.IsLocked());
					Sink.Write(encryptionHeader, 0, encryptionHeader.Length);
				}
			}
			else
			{
				base.Keys = null;
			}
		}
		public void CloseEntry()
		{
			long compressedSize;
			ZipAesOutputStream aesStream;
			bool hasDescriptorMark;
			if (currentEntry == null)
			{
				throw new ConnectionException(199, "current entry is null");
			}
			// For these methods the base class's WriteCentralDirectory, not this override, runs
			// before Compressor.GetTotalBytes is read.
			if (currentEntry.GetVersion() == 8 || currentEntry.GetVersion() == 98 || currentEntry.GetVersion() == 12)
			{
				base.WriteCentralDirectory();
			}
			compressedSize = currentEntry.GetVersion() == 8 || currentEntry.GetVersion() == 98 || currentEntry.GetVersion() == 12 ? Compressor.GetTotalBytes() : EntryBytesWritten;
			// ZipCrypto entries add the 12 header bytes; a locked one takes the CRC computed
			// during Write, an unlocked one keeps its supplied CRC. AES entries unwrap the sink,
			// add its written count and store CRC 0.
			if (currentEntry.DeriveKey().Length > 0 && currentEntry.IsModified())
			{
				if (!currentEntry.IsAesEncrypted())
				{
					if (currentEntry.IsLocked())
					{
						currentEntry.SetCrc(base.Crc.GetChecksumValue());
					}
					compressedSize += encryptionHeader.Length;
				}
				else
				{
					aesStream = (ZipAesOutputStream)Sink;
					Sink = aesStream.FinishAndGetOutput();
					compressedSize += aesStream.GetWrittenCount();
					currentEntry.SetCrc(0L);
				}
			}
			else
			{
				currentEntry.SetCrc(base.Crc.GetChecksumValue());
			}
			currentEntry.SetUncompressedSize(EntryBytesWritten);
			currentEntry.SetCompressedSize(compressedSize);
			this.Offset += compressedSize;
			// Example: a 5-byte name, no extra data, not sealed, 100 compressed bytes: Offset
			// grows by 100 + 30 + 5 = 135.
			this.Offset += 30 + EncodeName(currentEntry.GetFileName()).Length + currentEntry.GetExtraData().Length + (currentEntry.IsSealed() ? 20 : 0);
			// On success the sink now sits at the zeroed CRC field and has saved the end of the
			// data for RewindToMark.
			hasDescriptorMark = Sink.RestoreTo("descriptor");
			if (currentEntry.IsLocked() || !hasDescriptorMark)
			{
				if (hasDescriptorMark)
				{
					// Returns to the end of the data before appending the descriptor.
					Sink.RewindToMark();
				}
				// Data descriptor of 16 bytes, or 24 with 8-byte sizes when zip64 is set, matching
				// the Offset and SetPadding updates.
				WriteInt(134695760);
				WriteInt((int)currentEntry.GetCrc());
				if (zip64)
				{
					WriteLong(compressedSize);
					WriteLong(EntryBytesWritten);
				}
				else
				{
					WriteInt((int)compressedSize);
					WriteInt((int)EntryBytesWritten);
				}
				this.Offset += 16L;
				if (zip64)
				{
					this.Offset += 8L;
				}
				Sink.Flush();
				currentEntry.SetPadding(zip64 ? 24 : 16);
			}
			else
			{
				if (hasDescriptorMark)
				{
					// Overwrites the zeroed local header fields in place.
					WriteInt((int)currentEntry.GetCrc());
					if (!currentEntry.IsSealed())
					{
						WriteInt((int)compressedSize);
						WriteInt((int)EntryBytesWritten);
					}
					else
					{
						// Sealed entries keep -1 in the 4-byte sizes. RewindToMark must come
						// first, because RestoreTo saves the current position, so the second
						// RestoreTo again saves the end of the data for the final rewind.
						WriteInt(-1);
						WriteInt(-1);
						Sink.RewindToMark();
						Sink.RestoreTo("zip64header");
						// Zip64 extra field id 1 with 16 data bytes: uncompressed, then compressed
						// size.
						WriteShort(1);
						WriteShort(16);
						WriteLong(EntryBytesWritten);
						WriteLong(compressedSize);
					}
					Sink.RewindToMark();
				}
			}
			// The entry is listed for the directory only once its CRC and sizes are final.
			SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, currentEntry, 927, 1018);
			currentEntry = null;
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			int index;
			byte encrypted;
			if (currentEntry == null)
			{
				throw new ConnectionException(199, "current entry is null");
			}
			// Skipped for encrypted entries that are not locked, whose CRC was supplied before
			// writing.
			if (!(currentEntry.DeriveKey().Length != 0 && !currentEntry.IsLocked()))
			{
				base.Crc.Update(buffer, offset, count);
			}
			if (currentEntry.GetVersion() == 0)
			{
				// Encrypts stored data in place, so the caller's buffer holds the encrypted bytes
				// afterwards.
				if (currentEntry.IsPendingDecryption())
				{
					for (index = offset; index < offset + count; index++)
					{
						encrypted = (byte)(buffer[index] ^ base.Keys.GetKeyStreamByte());
						base.Keys.UpdateKeys(buffer[index]);
						buffer[index] = encrypted;
					}
				}
				Sink.Write(buffer, offset, count);
			}
			else
			{
				if (currentEntry.GetVersion() == 12)
				{
					CompressInChunks(buffer, offset, count);
				}
				else
				{
					base.Write(buffer, offset, count);
				}
			}
			// Counts uncompressed input bytes whatever the method.
			EntryBytesWritten += count;
		}
		/// <summary>
		/// Feeds at most 1000 bytes per step; 2500 bytes go in as 1000, 1000 and 500.
		/// </summary>
		private void CompressInChunks(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int chunk = count < 1000 ? count : 1000;
				Compressor.SetInputRange(buffer, offset, chunk);
				Compressor.ReadBytes(null, 0, 0);
				offset += chunk;
				count -= chunk;
			}
		}
		/// <summary>
		/// Exceptions thrown by WriteCompressed are passed on here, so callers see them.
		/// </summary>
		public void WriteChunk(byte[] buffer, int offset, int count)
		{
			try
			{
				// WriteCompressed takes only a buffer and a count, so a slice not starting at 0 is
				// copied out first; offset 10, count 5 becomes a new 5-byte array.
				if (offset != 0)
				{
					byte[] part = new byte[count];
					System.Array.Copy(buffer, offset, part, 0, count);
					buffer = part;
				}
				WriteCompressed(buffer, count);
			}
			catch (System.Exception)
			{
				throw;
			}
		}
		private byte[] EncodeName(string text)
		{
			System.Array encoded;
			try
			{
				// An empty EncodingName uses the default encoding, any other is used as a charset
				// name, and a ConnectionException becomes an IOException naming it.
				bool hasEncoding = !TextHelper2.Matches<string, string>(EncodingName, "", 755, 708);
				if (!hasEncoding)
				{
					encoded = EncodingHelper.EncodeDefault(text);
				}
				else
				{
					encoded = EncodingHelper.EncodeWithCharset(text, EncodingName);
				}
			}
			catch (ConnectionException)
			{
				throw new System.IO.IOException(TransferPump.ReplaceText<string, string, string>("Invalid encoding ", EncodingName, ".", '̄', '̏'));
			}
			return encoded as byte[];
		}
		/// <summary>
		/// Throws unless the entry is sealed and zip64 is enabled; called when a size or offset
		/// exceeds Zip32Limit.
		/// </summary>
		private void EnsureZip64(ArchiveEntry entry)
		{
			bool isZip64 = entry.IsSealed();
			if (!isZip64)
			{
				throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
			}
			isZip64 = zip64;
			if (!isZip64)
			{
				throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
			}
		}
		/// <summary>
		/// Writes the zip64 end record: size 44, versions 45, disks 0, both entry counts, directory
		/// size and start at Offset. Its locator follows, pointing at Offset + directorySize, where
		/// the record begins right after the directory, with 1 disk in total.
		/// </summary>
		public void WriteZip64EndOfCentralDirectory(int entryCount, int directorySize)
		{
			WriteInt(101075792);
			WriteLong(44L);
			WriteShort(45);
			WriteShort(45);
			WriteLong(0L);
			WriteLong((long)entryCount);
			WriteLong((long)entryCount);
			WriteLong((long)directorySize);
			WriteLong(this.Offset);
			WriteInt(117853008);
			WriteInt(0);
			WriteLong(this.Offset + directorySize);
			WriteInt(1);
		}
		public override void WriteCentralDirectory()
		{
			byte[] commentBytes;
			int directorySize, index;
			ArchiveEntry entry;
			int zip64Length, method;
			long compressedSize, uncompressedSize, entryOffset;
			byte[] nameBytes, extraData, entryComment;
			int entryCount, directoryOffset;
			// Returns when already finished, so Close after FinishArchive writes nothing more.
			bool open = !(Entries == null);
			if (!open)
			{
				return;
			}
			// An open entry is closed first so its sizes are final.
			if (currentEntry != null)
			{
				CloseEntry();
			}
			commentBytes = EncodeName(comment.Value);
			directorySize = 0;
			for (index = 0; index < Entries.GetCount(); index++)
			{
				entry = (ArchiveEntry)Entries.GetItem(index);
				zip64Length = 0;
				method = entry.GetEffectiveVersion();
				WriteInt(33639248);
				WriteShort(entry.GetAttributes());
				WriteShort(entry.GetAttributes());
				WriteShort(GetGeneralPurposeFlags(entry));
				WriteShort((short)method);
				WriteInt(entry.GetDosTime());
				WriteInt((int)entry.GetCrc());
				compressedSize = entry.GetCompressedSize();
				// Values past Zip32Limit are written as -1 and moved to the zip64 extra field, 8
				// bytes each plus 4 for its header. Example: only the compressed size too large
				// gives zip64Length 12.
				if (compressedSize > ZipConstants.Zip32Limit)
				{
					EnsureZip64(entry);
					WriteInt(-1);
					zip64Length += 8;
				}
				else
				{
					WriteInt((int)compressedSize);
				}
				uncompressedSize = entry.GetUncompressedSize();
				if (uncompressedSize > ZipConstants.Zip32Limit)
				{
					EnsureZip64(entry);
					WriteInt(-1);
					zip64Length += 8;
				}
				else
				{
					WriteInt((int)uncompressedSize);
				}
				entryOffset = entry.GetSize();
				if (entryOffset > ZipConstants.Zip32Limit)
				{
					EnsureZip64(entry);
					zip64Length += 8;
				}
				if (zip64Length > 0)
				{
					zip64Length += 4;
				}
				nameBytes = EncodeName(entry.GetFileName());
				WriteShort(nameBytes.Length);
				extraData = entry.GetExtraData();
				WriteShort(extraData.Length + zip64Length);
				entryComment = EncodeName(entry.GetComment());
				WriteShort(entryComment.Length);
				WriteShort(0);
				WriteShort(entry.IsUtf8() ? 1 : 0);
				// A name ending in "/" must have bit 16 in GetFlags.
				if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(entry.GetFileName(), "/", 889, 'ͤ') && (entry.GetFlags() & 16) == 0)
				{
					throw new System.IO.IOException("Mismatch in directory attribute.");
				}
				WriteInt(entry.GetFlags());
				if (entryOffset > ZipConstants.Zip32Limit)
				{
					WriteInt(-1);
				}
				else
				{
					WriteInt((int)entryOffset);
				}
				Sink.Write(nameBytes, 0, nameBytes.Length);
				if (zip64Length > 0)
				{
					WriteShort(1);
					WriteShort(zip64Length - 4);
					if (uncompressedSize > ZipConstants.Zip32Limit)
					{
						WriteLong(uncompressedSize);
					}
					if (compressedSize > ZipConstants.Zip32Limit)
					{
						WriteLong(compressedSize);
					}
					if (entryOffset > ZipConstants.Zip32Limit)
					{
						WriteLong(entryOffset);
					}
				}
				Sink.Write(extraData, 0, extraData.Length);
				Sink.Write(entryComment, 0, entryComment.Length);
				// 46 fixed bytes per central header plus its variable parts; the total goes into
				// both end records.
				directorySize += 46 + nameBytes.Length + zip64Length + extraData.Length + entryComment.Length;
			}
			if (zip64)
			{
				WriteZip64EndOfCentralDirectory(Entries.GetCount(), directorySize);
			}
			WriteInt(101010256);
			WriteShort(0);
			WriteShort(0);
			// Counts of 65534 or more are written as -1.
			entryCount = Entries.GetCount() >= 65534 ? -1 : Entries.GetCount();
			WriteShort((short)entryCount);
			WriteShort((short)entryCount);
			WriteInt(directorySize);
			// An Offset past Zip64Threshold is written as -1.
			directoryOffset = this.Offset > ZipConstants.Zip64Threshold ? -1 : (int)this.Offset;
			WriteInt(directoryOffset);
			WriteShort(commentBytes.Length);
			Sink.Write(commentBytes, 0, commentBytes.Length);
			Sink.Flush();
			// Null marks the archive finished for PutNextEntry, MarkRestorePoint and later
			// directory calls.
			Entries = null;
		}
		/// <summary>
		/// The sink is closed even when writing the directory throws.
		/// </summary>
		public override void Close()
		{
			try
			{
				this.WriteCentralDirectory();
			}
			finally
			{
				Sink.Close();
			}
		}
}
}
