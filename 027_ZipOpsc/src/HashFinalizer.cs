/*
 * Writes ZIP archives one entry at a time. HashFinalizer writes each local header and sends entry
 * bytes through a stored, chunked or base-class path, with optional traditional or AES encryption.
 * When an entry ends it fills in the sizes, and it ends the archive with the central directory and
 * end records. WriteEntryHeader finishes any pending entry before starting a new one, and after
 * WriteCentralDirectory or Close no more entries are accepted. TypeLookup is a seekable sink that
 * bookmarks named positions so earlier fields can be rewritten in place; ZipFileStream and
 * ResourceLookup forward IRecordWriter calls to a HashFinalizer.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;

namespace ZipOpsc
{
	/// <summary>
	/// Keeps one current entry (ms, set by WriteEntryHeader and cleared by FinishCurrentEntry) and
	/// a list of finished entries; WriteCentralDirectory consumes the list and then sets it to
	/// null, which marks the archive as finished.
	/// </summary>
	internal sealed class HashFinalizer : CipherWriter, IBufferWriter
	{
		internal static byte[] H<T0>(T0 hash, byte[] data, int offset, int count, int key1, int key2) where T0 : HashAlgorithm
		{
			return hash.TransformFinalBlock(data, offset, count);
		}

		/// <summary>
		/// Twelve-byte traditional-encryption header from InitZipCrypto; FinishCurrentEntry adds
		/// its length to the entry's stored byte count.
		/// </summary>
		internal byte[] EncryptionHeader;

		private ObjectList entries;

		/// <summary>
		/// Bytes handed to WriteData for the current entry, counted before compression or
		/// encryption; each WriteEntryHeader resets it to 0.
		/// </summary>
		internal long EntryBytesWritten;

		/// <summary>
		/// Running archive position: WriteEntryHeader stores it in the entry, FinishCurrentEntry
		/// moves it past the header, data and descriptor, and the end records use it as the
		/// directory offset.
		/// </summary>
		internal long ArchiveOffset;

		internal string EncodingName;

		private ZipEntryReadStream.StateHolder checksumHolder;

		public void SetComment(string a)
		{
			V = a;
		}

		public void SetZip64Mode(bool a)
		{
			h = a;
		}

		/// <summary>
		/// Builds the encrypted header from random bytes, replacing the last one or two with check
		/// bytes. Each byte is XORed with the keystream byte and its plain form then updates the
		/// keys, in that order. Example: g false and e = 0x1234 make plain byte 11 equal to 0x12; g
		/// true and c = 0xAABBCCDD make bytes 10 and 11 equal to 0xBB and 0xAA.
		/// </summary>
		private void InitZipCrypto(byte[] a, long c, int e, bool g)
		{
			T = new ZipCryptoEngine(a);
			EncryptionHeader = new byte[12];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
			{
				random.GetBytes(EncryptionHeader);
			}
			if (!g)
			{
				EncryptionHeader[11] = (byte)(e >> 8);
			}
			else
			{
				EncryptionHeader[10] = (byte)(c >> 16);
				EncryptionHeader[11] = (byte)(c >> 24);
			}
			for (int n = 0; n < 12; n++)
			{
				byte b4 = (byte)(EncryptionHeader[n] ^ T.DecryptByte());
				T.UpdateKeys(EncryptionHeader[n]);
				EncryptionHeader[n] = b4;
			}
		}

		public HashFinalizer(IArchiveSink a, CoderBase c, string e) : base(a, c)
		{
			checksumHolder = new ZipEntryReadStream.StateHolder();
			h = false;
			V = "";
			f = null;
			ms = null;
			entries = new ObjectList();
			checksumHolder.Sink = new ChecksumState();
			EntryBytesWritten = 0L;
			ArchiveOffset = 0L;
			EncodingName = e;
			IChainedWriter chained = c as IChainedWriter;
			if (chained != null)
			{
				chained.ChainWriter(this);
			}
		}

		public void SetArchiveOffset(long a)
		{
			ArchiveOffset = a;
		}

		/// <summary>
		/// Returns GetSplitIndex unchanged when it is not -1. Otherwise sets bit 1 for
		/// IsLocalFlagSet, 8 when the sink reports HasMoreEntries, and 2048 for a UTF-8
		/// EncodingName. For methods 8 and 9, GetVersionNeeded picks bits 1-2: 1 gives 6, 2 gives 4
		/// and 6 gives 2. Example: method 8, UTF-8 and value 2 yield 2052.
		/// </summary>
		private int GetFlags(ZipEntry a)
		{
			if (a.GetSplitIndex() != -1)
			{
				return a.GetSplitIndex();
			}
			int c = 0;
			if (a.IsLocalFlagSet())
			{
				c |= 1;
			}
			if (x.HasMoreEntries())
			{
				c |= 8;
			}
			if (string.Equals(EncodingName, "UTF-8", StringComparison.OrdinalIgnoreCase) || string.Equals(EncodingName, "UTF8", StringComparison.OrdinalIgnoreCase))
			{
				c |= 2048;
			}
			if (a.GetCompressionMethod() == 8 || a.GetCompressionMethod() == 9)
			{
				if (a.GetVersionNeeded() == 1)
				{
					c |= 6;
				}
				else if (a.GetVersionNeeded() == 2)
				{
					c |= 4;
				}
				else if (a.GetVersionNeeded() == 6)
				{
					c |= 2;
				}
			}
			return c;
		}

		/// <summary>
		/// Only a TypeLookup sink records the bookmark; any other sink ignores the call.
		/// </summary>
		public void MarkRestorePoint()
		{
			TypeLookup lookup = x as TypeLookup;
			if (lookup != null)
			{
				lookup.SetPassword("restore");
			}
		}

		/// <summary>
		/// Throws once the directory is written. A pending entry is finished first so that
		/// ArchiveOffset includes it before being stored for this entry.
		/// </summary>
		public void WriteEntryHeader(ZipEntry a)
		{
			if (entries == null)
			{
				throw new ZipException(199, "Can't put another zip entry -- stream was finished!");
			}
			int c = a.GetCompressionMethod();
			if (c == 0)
			{
				a.SetHeaderOffset(a.GetChecksum());
			}
			if (ms != null)
			{
				FinishCurrentEntry();
			}
			// WriteCentralDirectory reads this value back as the entry's local header position.
			a.SetUncompressedSize(ArchiveOffset);
			a.SetCompressionMethod(c);
			// Local file header signature 0x04034b50.
			A(67324752);
			P(a.GetHeaderLength());
			P(GetFlags(a));
			P(a.GetEffectiveMethod());
			A(a.GetDosDateTime());
			// Bookmarks the three zero values that follow; for entries that are not streamed,
			// FinishCurrentEntry seeks back here and overwrites them.
			x.SetPassword("descriptor");
			A(0);
			A(0);
			A(0);
			byte[] e = EncodeName(a.GetEntryName());
			if (a.IsAesMode())
			{
				a.BuildAesExtraData();
			}
			int g = a.GetEncryptionKeyData().Length;
			// Reserves 20 extra-field bytes for IsEncrypted entries; they are written under the
			// "zip64header" bookmark below.
			int j = a.IsEncrypted() ? 20 : 0;
			P(e.Length);
			P(g + j);
			x.WriteData(e, 0, e.Length);
			if (a.IsEncrypted())
			{
				x.SetPassword("zip64header");
				A(0);
				m(0L);
				m(0L);
			}
			x.WriteData(a.GetEncryptionKeyData(), 0, g);
			EntryBytesWritten = 0L;
			ms = a;
			checksumHolder.Sink.l();
			// Methods 8, 98 and 12 run through R, and FinishCurrentEntry reads R.GetTotalBytes for
			// the same three methods.
			if (c == 8 || c == 98 || c == 12)
			{
				R.Reset();
			}
			if (a.IsLocalFlagSet())
			{
				if (a.IsAesMode())
				{
					// One AesKeyMaterial is created on the first AES entry and reused by later
					// ones; non-empty extra data replaces its salt and turns salt reuse on.
					if (f == null)
					{
						f = new AesKeyMaterial();
						f.SetReuseSalt(!a.IsFolder());
					}
					if (a.GetExtraData() != null && a.GetExtraData().Length > 0)
					{
						f.salt = a.GetExtraData();
						f.SetReuseSalt(true);
					}
					x = new WinZipAesEncryptStream(x, a.GetAesStrength(), a.GetEncryptionHeader(), f);
					T = null;
				}
				else
				{
					// The 12-byte header goes straight after the local header, ahead of any entry
					// data.
					InitZipCrypto(a.GetEncryptionHeader(), a.GetCompressedSize(), a.GetDosDateTime(), a.IsStreamed());
					x.WriteData(EncryptionHeader, 0, EncryptionHeader.Length);
				}
			}
			else
			{
				T = null;
			}
		}

		/// <summary>
		/// Computes a, the bytes stored for the entry. GetChecksum then holds EntryBytesWritten and
		/// GetHeaderOffset holds a, which is how WriteCentralDirectory reads them later.
		/// </summary>
		public void FinishCurrentEntry()
		{
			if (ms == null)
			{
				throw new ZipException(199, "current entry is null");
			}
			if (ms.GetCompressionMethod() == 8 || ms.GetCompressionMethod() == 98 || ms.GetCompressionMethod() == 12)
			{
				base.WriteCentralDirectory();
			}
			long a = (ms.GetCompressionMethod() == 8 || ms.GetCompressionMethod() == 98 || ms.GetCompressionMethod() == 12) ? R.GetTotalBytes() : EntryBytesWritten;
			// Traditional encryption adds the 12 header bytes to a. AES unwraps the sink, adds the
			// bytes the AES stream reports and sets the compressed size to 0.
			if (ms.GetEncryptionHeader().Length > 0 && ms.IsLocalFlagSet())
			{
				if (!ms.IsAesMode())
				{
					if (ms.IsStreamed())
					{
						ms.SetCompressedSize(checksumHolder.Sink.W());
					}
					a += EncryptionHeader.Length;
				}
				else
				{
					WinZipAesEncryptStream c = (WinZipAesEncryptStream)x;
					x = c.FinishAndGetBaseStream();
					a += c.GetBytesWritten();
					ms.SetCompressedSize(0L);
				}
			}
			else
			{
				ms.SetCompressedSize(checksumHolder.Sink.W());
			}
			ms.SetChecksum(EntryBytesWritten);
			ms.SetHeaderOffset(a);
			ArchiveOffset += a;
			// Skips the local header: 30 fixed bytes plus name, key data and 20 more bytes when
			// IsEncrypted. Example: an 8-byte name with no key data and a = 500 adds 538.
			ArchiveOffset += 30 + EncodeName(ms.GetEntryName()).Length + ms.GetEncryptionKeyData().Length + (ms.IsEncrypted() ? 20 : 0);
			// The && skips ShouldSkipEntry for streamed entries; a true result from TypeLookup
			// means it has already seeked back to the "descriptor" bookmark.
			bool e = !ms.IsStreamed() && x.ShouldSkipEntry("descriptor");
			if (ms.IsStreamed() || !e)
			{
				// Data descriptor signature 0x08074b50, written at the current end. ArchiveOffset
				// grows by 16, or by 24 in the mode set by SetZip64Mode.
				A(134695760);
				A((int)ms.GetCompressedSize());
				if (h)
				{
					m(a);
					m(EntryBytesWritten);
				}
				else
				{
					A((int)a);
					A((int)EntryBytesWritten);
				}
				ArchiveOffset += 16L;
				if (h)
				{
					ArchiveOffset += 8L;
				}
				x.Finish();
				ms.SetVersionMadeBy(h ? 24 : 16);
			}
			else if (e)
			{
				// Overwrites the reserved header values in place. IsEncrypted entries get -1
				// there, and the real sizes go into the reserved extra field (id 1, length 16).
				A((int)ms.GetCompressedSize());
				if (!ms.IsEncrypted())
				{
					A((int)a);
					A((int)EntryBytesWritten);
				}
				else
				{
					A(-1);
					A(-1);
					// Returning to the saved end first means the next ShouldSkipEntry saves the
					// end again, so the final Close lands back after the entry data.
					x.Close();
					x.ShouldSkipEntry("zip64header");
					P(1);
					P(16);
					m(EntryBytesWritten);
					m(a);
				}
				x.Close();
			}
			ArchiveWrapper.AddToList<object, ArrayList>(entries, ms, '\t', '\u001B');
			ms = null;
		}

		/// <summary>
		/// Needs a current entry. Feeds the checksum sink unless the entry has an encryption header
		/// and is not streamed. Method 0 is written directly, 12 goes through EncodeInChunks and
		/// any other method through the base class.
		/// </summary>
		public override void WriteData(byte[] a, int c, int e)
		{
			if (ms == null)
			{
				throw new ZipException(199, "current entry is null");
			}
			if (ms.GetEncryptionHeader().Length == 0 || ms.IsStreamed())
			{
				checksumHolder.Sink.J(a, c, e);
			}
			if (ms.GetCompressionMethod() == 0)
			{
				// Encrypts the caller's array in place, so it holds ciphertext after the call.
				if (ms.IsPlainStored())
				{
					for (int g = c; g < c + e; g++)
					{
						byte j = (byte)(a[g] ^ T.DecryptByte());
						T.UpdateKeys(a[g]);
						a[g] = j;
					}
				}
				x.WriteData(a, c, e);
			}
			else if (ms.GetCompressionMethod() == 12)
			{
				EncodeInChunks(a, c, e);
			}
			else
			{
				base.WriteData(a, c, e);
			}
			EntryBytesWritten += e;
		}

		/// <summary>
		/// Passes at most 1000 bytes per round; e = 2500 gives 1000, 1000 and 500, and e of 0 does
		/// nothing.
		/// </summary>
		private void EncodeInChunks(byte[] a, int c, int e)
		{
			while (e > 0)
			{
				int g = e < 1000 ? e : 1000;
				R.SetInput(a, c, g);
				R.Encode(null, 0, 0);
				c += g;
				e -= g;
			}
		}

		/// <summary>
		/// With a non-zero offset the slice is copied to a new array starting at index 0; c = 4 and
		/// e = 10 copy a[4..13].
		/// </summary>
		public void WriteBytes(byte[] a, int c, int e)
		{
			if (c != 0)
			{
				byte[] part = new byte[e];
				Array.Copy(a, c, part, 0, e);
				a = part;
			}
			s(a, e);
		}

		/// <summary>
		/// Encoding failures surface as IOException naming EncodingName.
		/// </summary>
		private byte[] EncodeName(string a)
		{
			try
			{
				if (EncodingGuard.CompareStrings<string, string>(EncodingName, "", 178, '»'))
				{
					return PemEncoding.EncodeDefault(a);
				}
				return PemEncoding.EncodeNamed(a, EncodingName);
			}
			catch (ZipException)
			{
				throw new IOException(EncodingGuard.ConcatStrings<string, string, string>("Invalid encoding ", EncodingName, ".", 318, 365));
			}
		}

		/// <summary>
		/// A value over ZipLimits.MaxSafeOffset needs an IsEncrypted entry and zip64 mode, or
		/// IOException is thrown.
		/// </summary>
		private void EnsureZip64(ZipEntry a)
		{
			if (!a.IsEncrypted())
			{
				throw new IOException("Expected to be writing Zip64 format archive.");
			}
			if (!h)
			{
				throw new IOException("Expected to be writing Zip64 format archive.");
			}
		}

		/// <summary>
		/// Zip64 end record (0x06064b50) followed by its locator (0x07064b50). The record sits
		/// right after the directory, so the locator points to ArchiveOffset + c; 1000 and 200 give
		/// 1200.
		/// </summary>
		public void WriteZip64EndRecord(int a, int c)
		{
			A(101075792);
			m(44L);
			P(45);
			P(45);
			m(0L);
			m(a);
			m(a);
			m(c);
			m(ArchiveOffset);
			A(117853008);
			A(0);
			m(ArchiveOffset + c);
			A(1);
		}

		/// <summary>
		/// Does nothing after the first completed call; otherwise it finishes a pending entry
		/// before writing the directory.
		/// </summary>
		public override void WriteCentralDirectory()
		{
			if (entries == null)
			{
				return;
			}
			if (ms != null)
			{
				FinishCurrentEntry();
			}
			byte[] a = EncodeName(V);
			int c = 0;
			for (int e = 0; e < entries.GetCount(); e++)
			{
				ZipEntry g = (ZipEntry)entries.GetValueAt(e);
				int j = 0;
				int n = g.GetEffectiveMethod();
				// Central header signature 0x02014b50.
				A(33639248);
				P(g.GetHeaderLength());
				P(g.GetHeaderLength());
				P(GetFlags(g));
				P((short)n);
				A(g.GetDosDateTime());
				A((int)g.GetCompressedSize());
				long o = g.GetHeaderOffset();
				// Each value over the limit is written as -1 and adds 8 to j, and any such value
				// adds 4 more. Example: o and t over the limit give j = 20, written as id 1 with
				// length 16.
				if (o > ZipLimits.MaxSafeOffset)
				{
					EnsureZip64(g);
					A(-1);
					j += 8;
				}
				else
				{
					A((int)o);
				}
				long r = g.GetChecksum();
				if (r > ZipLimits.MaxSafeOffset)
				{
					EnsureZip64(g);
					A(-1);
					j += 8;
				}
				else
				{
					A((int)r);
				}
				long t = g.GetUncompressedSize();
				if (t > ZipLimits.MaxSafeOffset)
				{
					EnsureZip64(g);
					j += 8;
				}
				if (j > 0)
				{
					j += 4;
				}
				byte[] w = EncodeName(g.GetEntryName());
				P(w.Length);
				byte[] y = g.GetEncryptionKeyData();
				P(y.Length + j);
				byte[] z = EncodeName(g.GetComment());
				P(z.Length);
				P(0);
				P(g.IsDirty() ? 1 : 0);
				// A name matching "/" needs bit 16 set in GetDiskStart, or IOException is thrown.
				if (EncodingGuard.CompareStrings<string, string>(g.GetEntryName(), "/", 98, 'h') && (g.GetDiskStart() & 16) == 0)
				{
					throw new IOException("Mismatch in directory attribute.");
				}
				A(g.GetDiskStart());
				if (t > ZipLimits.MaxSafeOffset)
				{
					A(-1);
				}
				else
				{
					A((int)t);
				}
				x.WriteData(w, 0, w.Length);
				if (j > 0)
				{
					P(1);
					P(j - 4);
					// Extra-field order is r, o, then t, each only when over the limit.
					if (r > ZipLimits.MaxSafeOffset)
					{
						m(r);
					}
					if (o > ZipLimits.MaxSafeOffset)
					{
						m(o);
					}
					if (t > ZipLimits.MaxSafeOffset)
					{
						m(t);
					}
				}
				x.WriteData(y, 0, y.Length);
				x.WriteData(z, 0, z.Length);
				// Directory size: 46 fixed bytes plus name, extra, key data and comment.
				c += 46 + w.Length + j + y.Length + z.Length;
			}
			if (h)
			{
				WriteZip64EndRecord(entries.GetCount(), c);
			}
			// End record signature 0x06054b50; 65534 or more entries, or an ArchiveOffset over
			// ZipLimits.MaxEntrySize, are written as -1.
			A(101010256);
			P(0);
			P(0);
			int count = entries.GetCount() >= 65534 ? -1 : entries.GetCount();
			P((short)count);
			P((short)count);
			A(c);
			int offset = ArchiveOffset > ZipLimits.MaxEntrySize ? -1 : (int)ArchiveOffset;
			A(offset);
			P(a.Length);
			x.WriteData(a, 0, a.Length);
			x.Finish();
			entries = null;
		}

		/// <summary>
		/// Reset runs in finally, so the sink is reset even if writing the directory throws.
		/// </summary>
		public override void Close()
		{
			try
			{
				WriteCentralDirectory();
			}
			finally
			{
				x.Reset();
			}
		}

		internal static byte[] TransformFinal<T0>(T0 a, byte[] c, int e, int g, short j, short n) where T0 : HashAlgorithm
		{
			return a.TransformFinalBlock(c, e, g);
		}

		internal static Group GetGroup<T0>(T0 a, int c, char e, int g) where T0 : GroupCollection
		{
			return a[c];
		}

		internal static string GetDirectoryPath<T0>(T0 a, char c, char e) where T0 : class
		{
			return Path.GetDirectoryName(a as string);
		}
	}

	/// <summary>
	/// Maps IRecordWriter onto HashFinalizer over a TypeLookup file sink: SetMode starts an entry,
	/// Reset finishes it, Flush writes the directory, WriteString sets the archive comment and
	/// WriteLong sets ArchiveOffset.
	/// </summary>
	internal sealed class ZipFileStream : IRecordWriter
	{
		private HashFinalizer writer;

		public void SetFlag(bool a)
		{
			writer.SetZip64Mode(a);
		}

		public void WriteLong(long a)
		{
			writer.SetArchiveOffset(a);
		}

		public void SetLevel(int a)
		{
			writer.d(a);
		}

		/// <summary>
		/// With a TypeLookup sink, true makes Reset, which Close runs, also close the file.
		/// </summary>
		public void SetEnabled(bool a)
		{
			writer.x.SetSkipAll(a);
		}

		public ZipFileStream(RandomAccessFile a, CoderBase c, string d)
		{
			writer = new HashFinalizer(new TypeLookup(a), c, d);
		}

		public void SetMode(ZipEntry a)
		{
			writer.WriteEntryHeader(a);
		}

		public void Reset()
		{
			writer.FinishCurrentEntry();
		}

		public void WriteBytes(byte[] a, int c, int d)
		{
			writer.WriteData(a, c, d);
		}

		/// <summary>
		/// Only the low 8 bits are written; 0x1FF becomes 0xFF.
		/// </summary>
		public void WriteInt(int a)
		{
			byte[] obj = new byte[1];
			obj[0] = (byte)a;
			WriteBytes(obj, 0, 1);
		}

		public void Flush()
		{
			writer.WriteCentralDirectory();
		}

		public void Close()
		{
			writer.Close();
		}

		public void WriteString(string a)
		{
			writer.SetComment(a);
		}

		public void MarkRestorePoint()
		{
			writer.MarkRestorePoint();
		}

		internal static byte[] GetInitVector<T0>(T0 a, char c, char d) where T0 : SymmetricAlgorithm
		{
			return a.IV;
		}

		internal static int GetDay(ref DateTime a, short c, char d)
		{
			return a.Day;
		}
	}

	/// <summary>
	/// SetPassword appends a name with the current position; ShouldSkipEntry seeks to the newest
	/// matching bookmark; Close seeks back to where that search began.
	/// </summary>
	internal sealed class TypeLookup : IArchiveSink
	{
		private CryptoTransforms.StreamHolder holder;

		public void SetSkipAll(bool a)
		{
			closeOnReset = a;
		}
		private bool closeOnReset = false;

		internal long SavedPosition = 0L;

		internal ObjectList Names = new ObjectList();

		internal ObjectList Offsets = new ObjectList();

		public TypeLookup(RandomAccessFile a)
		{
			TypeLookup rt = this;
			object stream = a;
			rt.holder.s = stream as RandomAccessFile;
		}

		public void WriteData(byte[] a, int c, int d)
		{
			holder.s.Write(a, c, d);
		}

		public void SetBufferSize(int a)
		{
			holder.s.WriteByte(a);
		}

		public void Finish()
		{
		}

		/// <summary>
		/// Cuts the file at the current position, then closes it only after SetSkipAll(true), even
		/// if the cut fails.
		/// </summary>
		public void Reset()
		{
			try
			{
				holder.s.SetLength(holder.s.GetPosition());
			}
			finally
			{
				bool flag = !closeOnReset;
				if (!flag)
				{
					holder.s.Close();
				}
			}
		}

		public void SetPassword(string a)
		{
			ArchiveWrapper.AddToList<object, ArrayList>(Names, a, 'Ð', 'Â');
			this.Offsets.Add(holder.s.GetPosition());
		}

		/// <summary>
		/// Searching newest first makes a repeated name resolve to its latest bookmark;
		/// SavedPosition is updated even when no name matches.
		/// </summary>
		public bool ShouldSkipEntry(string a)
		{
			this.SavedPosition = holder.s.GetPosition();
			for (int i = this.Names.GetCount() - 1; i >= 0; i--)
			{
				if (EncodingGuard.CompareStrings<string, string>((string)this.Names.GetValueAt(i), a, 979, 'Ϛ'))
				{
					holder.s.Seek((long)this.Offsets.GetValueAt(i));
					return true;
				}
			}
			return false;
		}

		public void Close()
		{
			holder.s.Seek(SavedPosition);
		}

		/// <summary>
		/// Returns false, so GetFlags never sets bit 8 with this sink.
		/// </summary>
		public bool HasMoreEntries()
		{
			bool x = false;
			return x;
		}

		internal static Type ResolveType<T0>(T0 a, short c, int d) where T0 : class
		{
			return Type.GetType(a as string);
		}

		internal static void ReleaseLock<T0>(T0 a, short c, char d)
		{
			Monitor.Exit(a);
		}

		internal sealed class CodecState
		{
			internal int Count;

			internal char[] Chars;

			internal int[] Codes;

			internal int[][] Tables;

			internal int Mode;

			internal long Position;

			internal CodecState()
			{
			}
		}
	}

	/// <summary>
	/// Same forwarding as ZipFileStream, over an ArchiveWriter built from a ReadStream and an
	/// IBufferWriter.
	/// </summary>
	internal sealed class ResourceLookup : ReadStream, IRecordWriter
	{
		protected internal HashFinalizer Writer;

		/// <summary>
		/// Leaves Writer null, so the forwarding members need it assigned first.
		/// </summary>
		public ResourceLookup()
		{
		}

		public void WriteLong(long d)
		{
			Writer.SetArchiveOffset(d);
		}

		public ResourceLookup(ReadStream d, CoderBase g, string j, IBufferWriter m)
		{
			Writer = new HashFinalizer(new ArchiveWriter(d, m), g, j);
		}

		public void SetFlag(bool d)
		{
			Writer.SetZip64Mode(d);
		}

		public void SetLevel(int d)
		{
			Writer.d(d);
		}

		public void SetEnabled(bool d)
		{
			Writer.x.SetSkipAll(d);
		}

		public void SetMode(ZipEntry d)
		{
			Writer.WriteEntryHeader(d);
		}

		public void Reset()
		{
			Writer.FinishCurrentEntry();
		}

		public override void WriteBytes(byte[] d, int g, int j)
		{
			Writer.WriteData(d, g, j);
		}

		public override void WriteInt(int d)
		{
			byte[] obj = new byte[1];
			obj[0] = (byte)d;
			WriteBytes(obj, 0, 1);
		}

		public void Flush()
		{
			Writer.WriteCentralDirectory();
		}

		public override void Close()
		{
			Writer.Close();
		}

		public void WriteString(string d)
		{
			Writer.SetComment(d);
		}

		internal static byte[] GetBytes<T0>(T0 d, char g, int j) where T0 : MemoryStream
		{
			return d.ToArray();
		}

		internal static SynchronizationContext GetSyncContext(int d, char g)
		{
			return SynchronizationContext.Current;
		}
	}
}
