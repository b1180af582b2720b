/*
 * Reads, writes, appends to and deletes from ZIP archives held in a file, a byte array or a
 * stream, building on ArchiveBase. Prepare opens a reader over the current source, and LoadEntries
 * fills the shared entries list from the reader's headers. Save, Append and the two delete methods
 * then walk that list, and Save and Append send each chosen entry through WriteEntry into a writer
 * whose compressor comes from CreateCipher. The state field tracks progress: Prepare sets 1,
 * writing sets 2, and finished or failed operations mostly return it to 0. Archive-wide password
 * and unique-key settings are pushed into every current entry, and per-entry values win only while
 * the archive password is empty.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace shared30y
{
	internal class ZipArchive : ArchiveBase, IArchive
	{
		/// <summary>
		/// Forwards the buffer and its length to ReportProgress together with the current archive
		/// name and the running bytesProcessed total.
		/// </summary>
		public void WriteBuffer(byte[] buffer, int offset, int length)
		{
			ReportProgress(buffer, length, archiveFileName, bytesProcessed);
		}

		/// <summary>
		/// The starting offset set here is handed to the writer by Save through
		/// processor.SetStartingOffset, and is also reachable as the StartingOffset option.
		/// </summary>
		public void SetPosition(long position)
		{
			base.startingOffset = position;
		}

		public long GetPosition()
		{
			long position = base.startingOffset;
			return position;
		}

		public bool GetInheritPermissions()
		{
			bool value = inheritPermissions;
			return value;
		}

		public void SetInheritPermissions(bool value)
		{
			inheritPermissions = value;
		}

		internal bool IsAborted()
		{
			bool value = aborted;
			return value;
		}

		public string GetPassword()
		{
			object password = archiveOptions.Password;
			return password as string;
		}

		/// <summary>
		/// A null password is stored as an empty string. Every entry already in the list receives
		/// the same value, so a later Save or extract uses the new password for all of them.
		/// </summary>
		public virtual void SetPassword(string password)
		{
			archiveOptions.Password = password == null ? "" : password;
			for (int i = 0; i < entries.GetCount(); i++)
			{
				((IEntry)entries.Get(i)).SetPassword(archiveOptions.Password);
			}
		}

		public int GetCompressionMethod()
		{
			int value = compressionMethod;
			return value;
		}

		public void SetCompressionMethod(int value)
		{
			compressionMethod = value;
		}

		public int GetSubAllocSize()
		{
			int value = base.subAllocSize;
			return value;
		}

		public void SetSubAllocSize(int value)
		{
			base.subAllocSize = value;
		}

		public int GetMaximumModelOrder()
		{
			int value = archiveOptions.MaxModelOrder;
			return value;
		}

		public void SetMaximumModelOrder(int value)
		{
			archiveOptions.MaxModelOrder = value;
		}

		/// <summary>
		/// Reads the encryptionAlgorithm field. WriteEntry uses that field as the archive-wide
		/// encryption setting whenever an archive password is set.
		/// </summary>
		public int GetSplitSize()
		{
			int value = encryptionAlgorithm;
			return value;
		}

		public void SetSplitSize(int value)
		{
			encryptionAlgorithm = value;
		}

		public string GetComment()
		{
			object text = comment;
			return text as string;
		}

		public void SetComment(string text)
		{
			if (text == null)
			{
				text = "";
			}
			comment = text;
		}

		public EntryList GetEntryList()
		{
			object list = entries;
			return list as EntryList;
		}

		protected internal override void AddEntry()
		{
			ListHelper.Add<ArrayList, object>(entries, new EntryOptions(), 980, 915);
		}

		private byte[] GetPasswordBytes(string password)
		{
			byte[] bytes;
			if (Strings.AreEqual<string, string>(password, "", 445, 'ǔ'))
			{
				bytes = new byte[0];
			}
			else if (Strings.AreEqual<string, string>(encodingName, "", 227, '\u008A'))
			{
				bytes = CryptoUtil.GetBytes(password);
			}
			else
			{
				bytes = CryptoUtil.GetBytes(password, encodingName);
			}
			return bytes;
		}

		/// <summary>
		/// Stores markAsText, which WriteEntry passes to each builder through SetTextFlag.
		/// </summary>
		public void SetEncrypted(bool value)
		{
			markAsText = value;
		}

		public bool IsEncrypted()
		{
			bool value = markAsText;
			return value;
		}

		public void SetStreamingEncryption(bool value)
		{
			streamingEncryption = value;
		}

		public bool IsStreamingEncryption()
		{
			bool value = streamingEncryption;
			return value;
		}

		/// <summary>
		/// The flag is also copied into each existing entry. WriteEntry uses the archive value only
		/// when an archive password is set.
		/// </summary>
		public void SetAesGenerateUniqueKeys(bool value)
		{
			aesGenerateUniqueKeys = value;
			for (int i = 0; i < entries.GetCount(); i++)
			{
				((IEntry)entries.Get(i)).SetAesGenerateUniqueKeys(value);
			}
		}

		public bool IsAesGenerateUniqueKeys()
		{
			bool value = aesGenerateUniqueKeys;
			return value;
		}

		/// <summary>
		/// Clearing Data matters because Prepare prefers in-memory bytes over the file name, so
		/// stale bytes would otherwise be read instead of the new file.
		/// </summary>
		public override void SetFileName(string fileName)
		{
			base.SetFileName(fileName);
			archiveOptions.Data = null;
		}

		/// <summary>
		/// Closes any open archive and clears the file name, so that the next Prepare reads these
		/// bytes. An input stream set through SetInputStream still takes priority over them.
		/// </summary>
		public void LoadFromBytes(byte[] data)
		{
			if (IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			try
			{
				base.CloseArchive();
				ResetEntryState();
				archiveOptions.Data = data;
				archiveFileName = "";
			}
			catch (IOException ex)
			{
				HandleError(ex);
			}
		}

		/// <summary>
		/// Loads only the slice running from offset for length bytes, through the same path as
		/// LoadFromBytes.
		/// </summary>
		public void LoadFromBuffer(byte[] buffer, int offset, int length)
		{
			LoadFromBytes(CryptoUtil.Copy(buffer, offset, length));
		}

		/// <summary>
		/// Handles options by name. A query returns the current value as text, a set stores the
		/// parsed value and returns an empty string, and any name not listed here goes to
		/// ArchiveBase.ApplyOption.
		/// </summary>
		protected internal override string ApplyOption(OptionReader option)
		{
			if (option.Matches("StartingOffset"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", GetPosition(), 'Ȩ', 534);
				}
				SetPosition(option.GetLong());
			}
			else if (option.Matches("markastext"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", IsEncrypted(), 'Ǻ', 452);
				}
				SetEncrypted(option.GetBool());
			}
			else if (option.Matches("writetoprogressevent"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", GetWriteToProgressEvent(), 'Â', 252);
				}
				SetWriteToProgressEvent(option.GetBool());
			}
			else if (option.Matches("enablestreamingencryption"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", IsStreamingEncryption(), 'Z', 100);
				}
				SetStreamingEncryption(option.GetBool());
			}
			else if (option.Matches("aesgenerateuniquekeys"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", IsAesGenerateUniqueKeys(), 'ĥ', 283);
				}
				SetAesGenerateUniqueKeys(option.GetBool());
			}
			else if (option.Matches("ignoreversion"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", ignoreVersion, 'Ͳ', 844);
				}
				ignoreVersion = option.GetBool();
			}
			else if (option.Matches("Files.CompressionLevel"))
			{
				// Per-file options address an entry by option.GetIndex(). A query answers only
				// when that index is inside the list.
				if (option.IsQuery() && option.GetIndex() < entries.GetCount())
				{
					return (string)ValueFormatter.Concat<object, object>("", ((EntryOptions)entries.Get(option.GetIndex())).GetCompressionLevel(), 'Ñ', 239);
				}
				((EntryOptions)entries.Get(option.GetIndex())).SetCompressionLevel(option.GetInt());
			}
			else if (option.Matches("Files.Salt"))
			{
				if (option.IsQuery() && option.GetIndex() < entries.GetCount())
				{
					// The salt is shown as hex of at most its first 8 bytes. A new value is parsed
					// from hex and resized to 8 bytes before it is stored on the entry.
					object salt = ((EntryOptions)entries.Get(option.GetIndex())).GetSalt();
					return (string)CryptoUtil.ToHexString(CryptoUtil.Truncate(8, (byte[])salt));
				}
				object newSalt = CryptoUtil.Resize(8, CryptoUtil.FromHexString(option.GetString()));
				((EntryOptions)entries.Get(option.GetIndex())).SetSalt(newSalt as byte[]);
			}
			else if (option.Matches("UseFileModifiedByte"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", useFileModifiedByte, 'ǿ', 449);
				}
				useFileModifiedByte = option.GetBool();
			}
			else if (option.Matches("InheritPermissions"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", inheritPermissions, 'Ɖ', 439);
				}
				inheritPermissions = option.GetBool();
			}
			else if (option.Matches("CompressionMethod"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", GetCompressionMethod(), '.', 16);
				}
				SetCompressionMethod(option.GetInt());
			}
			else if (option.Matches("SubAllocSize"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", GetSubAllocSize(), 'J', 116);
				}
				SetSubAllocSize(option.GetInt());
			}
			else if (option.Matches("MaximumModelOrder"))
			{
				if (option.IsQuery())
				{
					return (string)ValueFormatter.Concat<object, object>("", GetMaximumModelOrder(), 'ê', 212);
				}
				SetMaximumModelOrder(option.GetInt());
			}
			else if (option.Matches("BlockSize"))
			{
				if (option.IsQuery())
				{
					return "" + archiveOptions.BlockSize;
				}
				archiveOptions.BlockSize = option.GetInt();
			}
			else
			{
				return base.ApplyOption(option);
			}
			return "";
		}

		/// <summary>
		/// The defaults for sub-allocation size 64, model order 16 and block size 9 feed the PPMd
		/// and BZip2 compressors in CreateCipher. The provider is kept only when it implements
		/// IPasswordProvider, otherwise passwordProvider stays unset.
		/// </summary>
		public ZipArchive(object provider, object parent) : base(parent)
		{
			archiveOptions.Data = null;
			comment = "";
			markAsText = false;
			streamingEncryption = false;
			aesGenerateUniqueKeys = false;
			ignoreVersion = false;
			useFileModifiedByte = false;
			inheritPermissions = false;
			archiveOptions.Password = "";
			encryptionAlgorithm = 0;
			base.startingOffset = 0L;
			compressionMethod = 0;
			base.subAllocSize = 64;
			archiveOptions.MaxModelOrder = 16;
			archiveOptions.BlockSize = 9;
			if (provider is IPasswordProvider)
			{
				passwordProvider = (IPasswordProvider)provider;
			}
		}

		/// <summary>
		/// Reads the whole source once to get its CRC-32, which WriteEntry needs before any data is
		/// written. Read returns -1 at end of data. For a caller's stream the position is moved
		/// back by the number of bytes consumed, so WriteEntry can read the same data again.
		/// </summary>
		private long ComputeCrc(string path, IInputStream stream)
		{
			long crc;
			if (stream == null)
			{
				FileSource source = new FileSource(path);
				byte[] buffer = new byte[BufferSize];
				int read = 0;
				Crc32 checksum = new Crc32();
				while ((read = source.Read(buffer, 0, BufferSize)) != -1)
				{
					checksum.Update(buffer, 0, read);
				}
				source.Close();
				crc = checksum.GetValue();
			}
			else
			{
				long total = 0L;
				byte[] buffer = new byte[BufferSize];
				int read = 0;
				Crc32 checksum = new Crc32();
				while ((read = stream.Read(buffer, 0, BufferSize)) != -1)
				{
					total += read;
					checksum.Update(buffer, 0, read);
				}
				stream.Seek(-total);
				if (!stream.CanSeek())
				{
					throw new ArchiveException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
				}
				crc = checksum.GetValue();
			}
			return crc;
		}

		/// <summary>
		/// Writes one entry through the processor and returns its builder, or null when the work
		/// was aborted. A negative level means use the archive's compression level. Only FileWriter
		/// and EntryWriter processors raise progress per chunk.
		/// </summary>
		public ZipEntryBuilder WriteEntry(string name, string path, int attributes, string entryComment, IInputStream stream, long timestamp, EntryProcessor processor, int entryEncryption, string entryPassword, bool entryUniqueKeys, int level, byte[] salt)
		{
			bool reportProgress = processor is FileWriter || processor is EntryWriter;
			ZipEntryBuilder builder = new ZipEntryBuilder(name);
			if (stream != null)
			{
				builder.SetTimestamp(timestamp);
			}
			else
			{
				// Without a stream the timestamp comes from the file on disk, so the timestamp
				// argument is ignored.
				builder.SetTimestamp(new FilePath(path).GetLastModified());
			}
			builder.SetAttributes(attributes);
			builder.SetComment(entryComment);
			builder.SetTextFlag(IsEncrypted());
			// When IsFilePath rejects the path, a stored header with zero sizes is written and no
			// data follows, so EndEntry is not called.
			if (!IsFilePath(path))
			{
				builder.SetMethod(0);
				builder.SetVersionNeeded(10);
				builder.SetCompressedSize(0L);
				builder.SetSize(0L);
				processor.BeginEntry(builder);
			}
			else
			{
				if (level < 0)
				{
					level = compressionLevel;
				}
				builder.SetCompressionLevel(level);
				if (level == 0)
				{
					builder.SetMethod(0);
					builder.SetVersionNeeded(10);
				}
				else
				{
					// The codes 8, 98 and 12 are the ZIP method codes for Deflate, PPMd and BZip2.
					// They must match the compressor that CreateCipher picks for the same
					// compressionMethod. Only Deflate gets the level.
					switch (compressionMethod)
					{
					case 0:
						builder.SetMethod(8);
						processor.SetCompressionLevel(level);
						break;
					case 1:
						builder.SetMethod(98);
						break;
					case 2:
						builder.SetMethod(12);
						break;
					}
				}
				// The entry is encrypted when either password is non-empty, and a non-empty
				// archive password overrides the entry's own password, unique-key flag and
				// encryption choice. For example, with the archive password empty, an entry
				// password "abc" and encryption 0, the entry uses "abc" and its own flag, and the
				// CRC is computed up front.
				if (!(Strings.AreEqual<string, string>(archiveOptions.Password, "", 125, '\u0014') && Strings.AreEqual<string, string>(entryPassword, "", 980, 'ν')))
				{
					builder.SetEncoding(encodingName);
					builder.SetPassword(Strings.AreEqual<string, string>(archiveOptions.Password, "", 941, 'τ') ? entryPassword : archiveOptions.Password);
					builder.SetEncrypted(true);
					builder.SetGenerateUniqueKeys(Strings.AreEqual<string, string>(archiveOptions.Password, "", 204, '¥') ? entryUniqueKeys : aesGenerateUniqueKeys);
					builder.SetSalt(salt);
					entryEncryption = Strings.AreEqual<string, string>(archiveOptions.Password, "", 630, 'ȟ') ? entryEncryption : encryptionAlgorithm;
					// Encryption 0 needs the CRC before the data is written. This is the reason
					// the source is read twice, unless useFileModifiedByte sets the modified-byte
					// flag instead.
					if (entryEncryption == 0)
					{
						if (!useFileModifiedByte)
						{
							builder.SetCrc(ComputeCrc(path, stream));
						}
						else
						{
							builder.SetUseModifiedByte(true);
						}
					}
					else
					{
						builder.SetEncryptionStrength(entryEncryption);
					}
				}
				// Zip64 is switched on when the stream length is over the threshold. Otherwise the
				// length of the file at path is checked.
				if (stream != null && stream.GetLength() > SizeLimits.Zip64Threshold)
				{
					builder.SetZip64(true);
				}
				else if (new FilePath(path).Length > SizeLimits.Zip64Threshold)
				{
					builder.SetZip64(true);
				}
				processor.BeginEntry(builder);
				if (stream == null)
				{
					stream = new FileSource(path);
				}
				byte[] buffer = new byte[BufferSize];
				int read = 0;
				// The stream is closed in every case, including one supplied by the caller. The
				// loop stops early when aborted, and DoEvents runs after each chunk.
				try
				{
					while ((read = stream.Read(buffer, 0, BufferSize)) != -1 && !aborted)
					{
						bytesProcessed += read;
						if (reportProgress)
						{
							ReportProgress(null, 0, archiveFileName, bytesProcessed);
						}
						processor.Write(buffer, 0, read);
						DoEvents(0);
					}
				}
				finally
				{
					stream.Close();
				}
				// An aborted entry is left without EndEntry, and the null result tells callers to
				// skip the follow-up work.
				if (aborted)
				{
					return null;
				}
				processor.EndEntry();
			}
			return builder;
		}

		/// <summary>
		/// The skip flag is a one-element array so that the FireBeginFile handler can change it.
		/// Entries read from disk have their attributes refreshed from the file before writing.
		/// </summary>
		protected internal virtual void ProcessEntry(int index, EntryProcessor processor)
		{
			IEntry entry = (IEntry)entries.GetEntry(index);
			bool[] skip = new bool[1];
			skip[0] = ShouldSkip(entry.GetFilePath(), index);
			FireBeginFile(index, skip);
			if (skip[0])
			{
				return;
			}
			if (entry.GetInputStream() == null && IsFilePath(entry.GetFilePath()))
			{
				int fileAttributes = GetFileAttributes(new FilePath(entry.GetFilePath()), true);
				entry.SetAttributes(fileAttributes);
			}
			IEntry options = (IEntry)entries.Get(index);
			int attributes = entry.GetAttributes();
			ZipEntryBuilder result = WriteEntry(entry.GetName(), entry.GetFilePath(), attributes, entry.GetComment(), entry.GetInputStream(), DateConverter.ToTicks(entry.GetModifiedTime()), processor, entry.GetEncryptionAlgorithm(), entry.GetPassword(), options.GetAesGenerateUniqueKeys(), options.GetCompressionLevel(), options.GetSalt());
			// Only on success are the key data, modified time and CRC produced by the write copied
			// back, because an aborted WriteEntry returns null.
			if (!aborted)
			{
				options.SetKeyData(result.GetKeyData());
				entry.SetModifiedTime(result.GetModifiedTime());
				entry.SetCrc(result.GetCrc());
				FireEndFile(index);
			}
		}

		/// <summary>
		/// Runs a linear scan over every entry name, so each call costs time in proportion to the
		/// list size.
		/// </summary>
		public bool ContainsEntry(string name)
		{
			for (int i = 0; i < entries.GetCount(); i++)
			{
				if (Strings.AreEqual<string, string>(((IEntry)entries.GetEntry(i)).GetName(), name, 283, 'Ų'))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds new entries to an existing archive file. In-memory data, a set input stream, an
		/// empty file name or a missing file are each rejected with Fail before any work starts.
		/// </summary>
		public void Append()
		{
			bool completed;
			if (IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			if (!(archiveOptions.Data == null || archiveOptions.Data.Length == 0))
			{
				Fail(121, "Append not supported for in-memory archives.");
			}
			else if (inputStream != null)
			{
				Fail(121, "Append not supported for streamed archives.");
			}
			else if (StringHelper.Length<string>(archiveFileName, 588, 571) == 0)
			{
				Fail(121, "Append not supported for in-memory archives.");
			}
			else if (!new FilePath(archiveFileName).Exists())
			{
				Fail(119, "A valid archive filename must be specified.");
			}
			completed = false;
			try
			{
				try
				{
					// The existing archive's listing is loaded into a separate ZipArchive, so this
					// instance's entries stay as the list to add.
					ZipArchive existing = new ZipArchive(passwordProvider, new object());
					existing.SetCompressionLevel(base.GetCompressionLevel());
					existing.SetFileName(GetArchiveFileName());
					if (IsBusy())
					{
						Fail(125, "Component is busy.");
					}
					// Both branches open a new writer and load entries; an open reader is closed
					// first, otherwise state moves to 1 first.
					if (!(state != 1 || reader.IsClosed()))
					{
						CloseStream();
						reader = new EntryWriter(archiveFileName, CreateCipher(), encodingName, passwordProvider);
						existing.LoadEntries(reader);
					}
					else
					{
						state = 1;
						reader = new EntryWriter(archiveFileName, CreateCipher(), encodingName, passwordProvider);
						existing.LoadEntries(reader);
					}
					// An entry is added only if it is not excluded, not skipped and its name is
					// not already in the archive. A duplicate name raises error 133 and is left
					// out.
					bool[] toAdd = new bool[entries.GetCount()];
					int count = 0;
					for (int i = 0; i < entries.GetCount(); i++)
					{
						toAdd[i] = false;
						if (!IsExcluded(i))
						{
							IEntry entry = (IEntry)entries.GetEntry(i);
							if (!ShouldSkip(entry.GetFilePath(), i))
							{
								if (!existing.ContainsEntry(entry.GetName()))
								{
									toAdd[i] = true;
									count++;
								}
								else
								{
									FireError("File already exists in the archive.", 133, i, entry.GetName());
								}
							}
						}
					}
					if (count > 0)
					{
						((EntryWriter)reader).SetComment(GetComment());
						// Zip64 is needed when the existing file plus the new data passes the size
						// threshold, or when the combined entry count passes 65534. The classic
						// ZIP end record holds 16-bit counts.
						if (new FilePath(archiveFileName).Length + totalSize > SizeLimits.Zip64Threshold)
						{
							((EntryWriter)reader).SetZip64(true);
						}
						if (existing.entries.GetCount() + count > 65534)
						{
							((EntryWriter)reader).SetZip64(true);
						}
						state = 2;
						for (int i = 0; i < entries.GetCount(); i++)
						{
							if (!toAdd[i])
							{
								continue;
							}
							bool[] skip = new bool[1];
							FireBeginFile(i, skip);
							if (skip[0])
							{
								continue;
							}
							IEntry entry = (IEntry)entries.GetEntry(i);
							int attributes = entry.GetAttributes();
							// Appended entries are written with an empty comment and with each
							// entry's own encryption settings.
							WriteEntry(entry.GetName(), entry.GetFilePath(), attributes, "", entry.GetInputStream(), DateConverter.ToTicks(entry.GetModifiedTime()), (EntryWriter)reader, entry.GetEncryptionAlgorithm(), entry.GetPassword(), entry.GetAesGenerateUniqueKeys(), entry.GetCompressionLevel(), entry.GetSalt());
							if (!aborted)
							{
								FireEndFile(i);
							}
						}
						// Cancel is used on abort and Finish otherwise, so that a half-written
						// append does not get a final directory.
						if (aborted)
						{
							((EntryWriter)reader).Cancel();
						}
						else
						{
							((EntryWriter)reader).Finish();
						}
					}
					CloseStream();
					completed = true;
					state = 0;
					if (!aborted)
					{
						// Prepare reloads the listing so that entries reflect the updated file. It
						// is skipped after an abort.
						Prepare();
					}
					aborted = false;
				}
				catch (IOException ex)
				{
					HandleError(ex);
				}
			}
			finally
			{
				// Leaves state 1 alone but returns any other value to 0. It closes the stream only
				// when the normal path did not reach its own CloseStream.
				if (state != 1)
				{
					state = 0;
				}
				if (!completed)
				{
					try
					{
						CloseStream();
					}
					catch (IOException ex)
					{
						HandleError(ex);
					}
				}
			}
		}

		/// <summary>
		/// Prepare is called first, so the match mask lines up with the entries as stored on disk.
		/// An entry is deleted when its name matches the pattern and does not match excludePattern.
		/// </summary>
		public void DeleteMatching(string pattern)
		{
			if (IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			if (!(archiveOptions.Data == null || archiveOptions.Data.Length == 0))
			{
				Fail(122, "Delete not supported for in-memory archives.");
			}
			try
			{
				Prepare();
				reader.CloseWriter();
				state = 2;
				bool[] matches = new bool[entries.GetCount()];
				for (int i = 0; i < entries.GetCount(); i++)
				{
					matches[i] = MatchesPattern(((IEntry)entries.GetEntry(i)).GetName(), pattern, false) && !MatchesPattern(((IEntry)entries.GetEntry(i)).GetName(), excludePattern, false);
				}
				reader.DeleteSelected(matches, this);
				state = 1;
				if (!aborted)
				{
					Prepare();
				}
				aborted = false;
			}
			catch (IOException ex)
			{
				state = 0;
				HandleError(ex);
			}
			finally
			{
				// Reached still at 2 only when a non-IO exception left the rewrite unfinished.
				if (state == 2)
				{
					state = 0;
				}
			}
		}

		public void DeleteEntries(string pattern)
		{
			if (IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			if (!(archiveOptions.Data == null || archiveOptions.Data.Length == 0))
			{
				Fail(122, "Delete not supported for in-memory archives.");
			}
			try
			{
				// Copies are taken before Prepare clears and reloads the list, so they keep the
				// caller's per-entry settings. When Clone throws, the original entry object is
				// kept instead.
				EntryList copies = new EntryList();
				for (int i = 0; i < entries.GetCount(); i++)
				{
					try
					{
						ListHelper.Add<ArrayList, object>(copies, ((IEntry)entries.Get(i)).Clone(), 675, 740);
					}
					catch (Exception)
					{
						ListHelper.Add<ArrayList, object>(copies, (IEntry)entries.Get(i), 867, 804);
					}
				}
				Prepare();
				reader.CloseWriter();
				state = 2;
				bool[] matches = new bool[entries.GetCount()];
				for (int i = 0; i < entries.GetCount(); i++)
				{
					matches[i] = MatchesPattern(((IEntry)entries.GetEntry(i)).GetName(), pattern, false) && !MatchesPattern(((IEntry)entries.GetEntry(i)).GetName(), excludePattern, false);
				}
				reader.RemoveSelected(matches, copies, this);
				state = 1;
				if (!aborted)
				{
					Prepare();
				}
				aborted = false;
			}
			catch (IOException ex)
			{
				state = 0;
				HandleError(ex);
			}
			finally
			{
				if (state == 2)
				{
					state = 0;
				}
			}
		}

		public void SetInputStream(IInputStream stream)
		{
			inputStream = stream;
		}

		public void SetOutputStream(IInputStream stream)
		{
			outputStream = stream;
		}

		/// <summary>
		/// Maps compressionMethod 0, 1 and 2 to Deflate, PPMd and BZip2. Any other value falls back
		/// to Deflate.
		/// </summary>
		public ICipher CreateCipher()
		{
			object cipher;
			switch (compressionMethod)
			{
			case 0:
				cipher = new DeflateCompressor();
				break;
			case 1:
				cipher = new PpmdCompressor(GetMaximumModelOrder(), GetSubAllocSize());
				break;
			case 2:
				cipher = new BZip2Compressor(archiveOptions.BlockSize);
				break;
			default:
				cipher = new DeflateCompressor();
				break;
			}
			return (ICipher)cipher;
		}

		/// <summary>
		/// The writer depends on the target. With streaming off and no output stream, a FileWriter
		/// opens archiveFileName as a read-write random-access file. Any output stream, or
		/// streaming to a file or to no target, uses a StreamingWriter, which receives this archive
		/// only when streaming is on.
		/// </summary>
		public override void Save()
		{
			EntryProcessor processor = null;
			try
			{
				if (!CanSave())
				{
					return;
				}
				state = 2;
				FilePath file = Strings.AreEqual<string, string>(archiveFileName, "", 777, '͠') ? null : new FilePath(archiveFileName);
				ICipher cipher = CreateCipher();
				if (streaming && outputStream != null)
				{
					processor = new StreamingWriter(outputStream, cipher, encodingName, this);
				}
				else if (outputStream != null)
				{
					processor = new StreamingWriter(outputStream, cipher, encodingName, (IArchive)null);
				}
				else if (streaming && file == null)
				{
					processor = new StreamingWriter((IInputStream)null, cipher, encodingName, this);
				}
				else if (streaming)
				{
					processor = new StreamingWriter((IInputStream)new FileOutput(file), cipher, encodingName, this);
				}
				else
				{
					processor = new FileWriter(new RandomAccessFile(file, "rw"), cipher, encodingName);
				}
				processor.SetStartingOffset(GetPosition());
				processor.SetCreate(true);
				processor.SetComment(comment);
				if (totalSize > SizeLimits.Zip64Threshold)
				{
					processor.SetZip64(true);
				}
				if (entries.GetCount() >= 65534)
				{
					processor.SetZip64(true);
				}
				// The condition holds when a password is set and the writer streams, meaning
				// streaming is on or an output stream is set. In that case Fail runs unless
				// streamingEncryption was enabled.
				if (!(Strings.AreEqual<string, string>(archiveOptions.Password, "", 567, 'ɞ') || !streaming && outputStream == null))
				{
					if (!streamingEncryption)
					{
						Fail(106, "Streaming not supported while encrypting zip files.");
					}
				}
				// Only entries flagged in selected are written, and the loop stops starting new
				// entries after an abort.
				for (int i = 0; i < entries.GetCount(); i++)
				{
					if (selected[i] && !aborted)
					{
						ProcessEntry(i, processor);
					}
				}
				if (!aborted)
				{
					processor.Finish();
				}
				// A caller's output stream stays open when closeOutputStream is false. Every other
				// target is closed here.
				if (!(outputStream != null && !closeOutputStream))
				{
					processor.Close();
				}
			}
			catch (Exception ex)
			{
				// The processor is closed under the same rule and its own errors are ignored.
				// IOExceptions go to HandleError, ArchiveExceptions are rethrown, and any other
				// type is wrapped with its type name in the message.
				try
				{
					if (!(outputStream != null && !closeOutputStream || processor == null))
					{
						processor.Close();
					}
				}
				catch (Exception)
				{
				}
				state = 0;
				if (ex is IOException)
				{
					HandleError((IOException)ex);
				}
				else
				{
					if (ex is ArchiveException)
					{
						throw (ArchiveException)ex;
					}
					string typeName = MemberHelper.GetName<MemberInfo>(TypeHelper.GetTypeOf<Exception>(ex, 'Μ', 979), 'Ƌ', 393) as string;
					string message = Concatenator.Concat<string, string, string, string>("Unknown exception type (", typeName, "): ", ArchiveException.GetMessage(ex), 452, 472) as string;
					throw new ArchiveException(ErrorCodes.Unknown, message);
				}
			}
			state = 0;
			// After an abort the partly written file is deleted when no output stream was used,
			// and then the settings are reset.
			if (aborted)
			{
				try
				{
					if (outputStream == null)
						new FilePath(archiveFileName).Delete();
				}
				catch (Exception)
				{
				}
				Reset();
			}
		}

		/// <summary>
		/// Rebuilds entries from the reader's headers in order, so index i here matches header i in
		/// the reader. Every entry gets the archive password, and its encryption algorithm is the
		/// AES strength or 0 for others.
		/// </summary>
		private void LoadEntries(EntryReader source)
		{
			ListClearer.Clear<ArrayList>(entries, 'ȑ', 'ɸ');
			for (int i = 0; i < source.Count; i++)
			{
				ZipEntryBuilder header = source.GetEntry(i);
				AddEntry();
				IEntry entry = (IEntry)entries.GetEntry(i);
				entry.SetDate(DateConverter.FromTicks(header.GetTimestamp()));
				entry.SetSizeText(TextHelper.Replace<string>(FormatSize(header.GetCompressedSize()), '\u00A0', 'á', 175, 177));
				entry.SetShortSizeText(TextHelper.Replace<string>(base.FormatShortSize(header.GetCompressedSize()), '\u00A0', 'á', 512, 542));
				entry.SetModifiedTime(header.GetModifiedTime());
				entry.SetCrc(header.GetCrc());
				entry.SetAttributes(header.GetAttributes());
				entry.SetSize(header.GetSize());
				entry.SetPassword(archiveOptions.Password);
				entry.SetFlags(header.GetFlags());
				entry.SetKeyData(header.GetKeyData());
				entry.SetEncryptionAlgorithm(header.IsAesEncrypted() ? header.GetAesStrength() : 0);
			}
			comment = source.Comment;
		}

		/// <summary>
		/// The source is chosen in this order: a set input stream, then non-empty in-memory data,
		/// then the archive file name, which must not be empty. On any failure the list and entry
		/// state are cleared before HandleError.
		/// </summary>
		public override void Prepare()
		{
			if (IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			state = 1;
			try
			{
				if (reader != null)
				{
					CloseStream();
				}
				if (inputStream != null)
				{
					reader = new EntryReader(inputStream, encodingName, passwordProvider, ignoreVersion);
				}
				else if (archiveOptions.Data != null && archiveOptions.Data.Length != 0)
				{
					reader = new EntryReader(archiveOptions.Data, encodingName, passwordProvider, ignoreVersion);
				}
				else
				{
					if (Strings.AreEqual<string, string>(archiveFileName, "", 335, 'Ħ'))
					{
						Fail(119, "A valid archive filename must be specified.");
					}
					reader = new EntryReader(archiveFileName, encodingName, passwordProvider, ignoreVersion);
				}
				LoadEntries(reader);
				reader.Commit();
			}
			catch (Exception ex)
			{
				ListClearer.Clear<ArrayList>(entries, '²', 'Û');
				ResetEntryState();
				HandleError(ex);
			}
		}

		/// <summary>
		/// Passes the entry's own password to the reader as key bytes when it is non-empty.
		/// ExtractEntry calls this before it retries.
		/// </summary>
		protected internal override void RemoveFile(int index)
		{
			string password = ((IEntry)entries.Get(index)).GetPassword();
			if (!Strings.AreEqual<string, string>(password, "", 864, '̉'))
			{
				reader.SetPasswordKey(GetPasswordBytes(password));
			}
		}

		protected internal override void CloseWriter()
		{
			reader.CloseWriter();
		}

		protected internal override void Commit()
		{
			reader.Commit();
		}

		protected internal void CloseStream()
		{
			reader.CloseStream();
		}

		/// <summary>
		/// Entries with attribute bit 16 set become directories under extractToPath, created only
		/// when keepPaths is on. Other entries are extracted, and their attributes are applied when
		/// a path is kept.
		/// </summary>
		protected internal override void ExtractEntry(int index)
		{
			try
			{
				ZipEntryBuilder header = reader.GetEntry(index);
				IEntry entry = (IEntry)entries.GetEntry(index);
				if ((header.GetAttributes() & 16) != 0)
				{
					if (StringHelper.Length<string>(entry.GetFilePath(), 989, 938) > 0 && keepPaths)
					{
						// Every kept path is checked by IsWithinExtractPath before anything is
						// created or written.
						if (!IsWithinExtractPath(entry.GetFilePath()))
						{
							Fail(113, "Failed to create necessary directories.");
						}
						string directory = PathHelper.Combine<string, string>(extractToPath, entry.GetFilePath(), 339, 343);
						if (!new FilePath(directory).Exists())
						{
							if (!new FilePath(directory).CreateDirectories())
							{
								Fail(113, "Failed to create necessary directories.");
							}
						}
					}
				}
				else
				{
					if (keepPaths && !string.IsNullOrEmpty(entry.GetFilePath()) && !IsWithinExtractPath(entry.GetFilePath()))
					{
						Fail(113, "Failed to create necessary directories.");
					}
					bool extracted = ExtractFile(entry.GetFilePath(), entry.GetName(), reader.OpenEntryStream(index), reader.GetEntry(index).GetTimestamp(), index);
					if (extracted && !aborted && keepPaths && !Strings.AreEqual<string, string>(entry.GetFilePath(), "", 729, 'ʰ'))
					{
						ApplyAttributes(new FilePath(PathHelper.Combine<string, string>(extractToPath, entry.GetFilePath(), 442, 446)), entry.GetAttributes());
					}
				}
			}
			catch (IOException ex)
			{
				HandleError(ex);
			}
			catch (ArchiveException ex)
			{
				// On error code 105 the password provider is asked for a password. A non-empty
				// answer is stored on the entry and the extraction retries by recursion, so
				// repeated wrong answers keep prompting until an empty one rethrows.
				if (ex.GetCode() != 105)
				{
					throw ex;
				}
				string[] password = new string[] { "" };
				RequestPassword(index, password);
				if (StringHelper.Length<string>(password[0], 890, 781) == 0)
				{
					throw ex;
				}
				((IEntry)entries.Get(index)).SetPassword(password[0]);
				RemoveFile(index);
				ExtractEntry(index);
			}
		}

		/// <summary>
		/// Resolves both paths in full and accepts the target only when it equals the base or
		/// starts with the base plus a separator, ignoring case. For example, with base C:\out and
		/// relative ..\x the target is C:\x, which fails the check. The separator stops C:\outer
		/// from passing as inside C:\out.
		/// </summary>
		private bool IsWithinExtractPath(string relativePath)
		{
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(extractToPath) ? "." : extractToPath);
			string targetPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
			string baseWithSeparator = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) || basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
			return string.Equals(targetPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase) || targetPath.StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase);
		}

		protected internal override void CloseIfOpen()
		{
			if (reader != null)
			{
				CloseStream();
			}
		}

		/// <summary>
		/// Also clears the password through SetPassword, so every current entry loses its password
		/// too.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			SetPassword("");
			SetComment("");
			SetEncrypted(false);
			base.startingOffset = 0L;
		}

		/// <summary>
		/// The password array works as an out parameter. The provider may fill slot 0 for the entry
		/// at index, and it stays unchanged when no provider is set.
		/// </summary>
		public void RequestPassword(int index, string[] password)
		{
			if (!(passwordProvider == null || !(passwordProvider is IPasswordProvider)))
			{
				((IPasswordProvider)passwordProvider).RequestPassword(index, password);
			}
		}
	}
}
