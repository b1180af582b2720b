/*
 * Gathers files from disk into a list of TarEntry items and then walks that list to extract or
 * process each entry, leaving the per-entry work to subclasses. Files come in through
 * ParseIntSafe, addMatchingFiles, addFileEntry and addDirectoryEntries; the archive itself and
 * paths already listed are skipped. RunOperation and processArchive then fill the parallel
 * selected array from the exclusion pattern string, the attribute bitmask and the recursion flag,
 * and add up TotalBytes. processEntries calls the abstract ExtractEntry for each entry that is not
 * skipped; State is 3 while that loop runs and 1 afterwards. Writing goes through
 * extractFileEntry, which refuses any target that resolves outside the output folder.
 */
using System;
using System.Collections;
using System.IO;

namespace FenreNix
{
	/// <summary>
	/// Holds the entry list and the filter settings; subclasses supply Open, Flush, ExtractEntry,
	/// Commit and Save, and processArchive calls the first four in that order.
	/// </summary>
	internal abstract class ArchiveExtractor : ArchiveCompressor
	{
		/// <summary>
		/// Output folder. GetDirectory keeps a trailing separator on any non-empty value, so
		/// extractFileEntry can join a file name straight onto it.
		/// </summary>
		protected internal string _filename;
		/// <summary>
		/// Every read casts the items to TarEntry, so only TarEntry objects may be stored here.
		/// </summary>
		protected internal TrackedArrayList entries;
		/// <summary>
		/// Runs parallel to entries by index. It is reallocated only when it is shorter than
		/// entries, so it can be longer than the list, with stale values past the end.
		/// </summary>
		protected internal bool[] selected;
		/// <summary>
		/// One or more patterns separated by '|', which matchesFilter tests one at a time.
		/// </summary>
		protected internal string excludedFiles;
		/// <summary>
		/// Bitmask: R=1, H=2, S=4, A=32, as set by parseExcludedAttributes. An entry whose user id
		/// shares any bit with this mask is skipped.
		/// </summary>
		protected internal int excludedAttributes;
		protected internal bool recurseSubdirectories;
		// The names ZipArchive, the subclass, uses for the fields and checks below.
		protected internal TrackedArrayList Entries { get { return entries; } set { entries = value; } }
		protected internal bool[] Selected { get { return selected; } set { selected = value; } }
		protected internal string ExcludedFiles { get { return excludedFiles; } set { excludedFiles = value; } }
		protected internal bool IsDirectory(string path) { return isDirectory(path); }
		/// <summary>
		/// A true result means the entry should be skipped.
		/// </summary>
		protected internal bool IsSkipped(string filename, int index) { return verifyLocalFile(filename, index); }
		protected internal bool IsFiltered(int index) { return filterEntry(index); }
		protected internal bool MatchesPattern(string path, string filters, bool resolvePaths) { return matchesFilter(path, filters, resolvePaths); }
		protected internal bool ExtractFile(string fileName, string entryName, ByteSink data, long modifiedTime, int index) { return extractFileEntry(fileName, entryName, data, modifiedTime, index); }
		protected internal string ExtractPath { get { return _filename; } set { _filename = value; } }
		/// <summary>
		/// The model order and block size are kept in the dataLength and dataIndex fields.
		/// </summary>
		protected internal int ModelOrder { get { return dataLength; } set { dataLength = value; } }
		protected internal int BlockSize { get { return dataIndex; } set { dataIndex = value; } }
		internal void ApplySetting(bool recurse) { setRecurseSubdirectories(recurse); }
		internal byte[] data;
		internal bool hasData;
		internal bool isValid;
		internal string dataText;
		internal int dataLength;
		internal int dataIndex;

		/// <summary>
		/// Called by processEntries only for entries that pass the selection and attribute checks.
		/// A CodecException thrown here is passed to ConfirmOrThrow instead of ending the loop.
		/// </summary>
		protected internal abstract void ExtractEntry(int entryNdx);

		public abstract void Save();

		public abstract void Open();

		protected internal abstract void Flush();

		protected internal abstract void Commit();

		#region Constructors

		/// <summary>
		/// Default settings: extract-files-only off (Pending false), overwriting on, recursion on,
		/// no exclusions.
		/// </summary>
		public ArchiveExtractor(object parent) : base(parent)
		{
			// initialize all of the class members
			_filename = "";
			entries = new TrackedArrayList();
			selected = new bool[0];
			excludedFiles = "";
			excludedAttributes = 0;
			Pending = false;
			OverwriteExisting = true;
			recurseSubdirectories = true;
		}

		#endregion

		/// <summary>
		/// Before the path changes, every entry's timestamp and compressed size are reset to -1 and
		/// the current operation is finished.
		/// </summary>
		public override void SetArchivePath(string path)
		{
			if (base.EnsureMasterThread())
				ThrowError(125, "Component is busy.");
			try
			{
				IsSynchronizeEvents();
				base.FinishOperation();
				base.SetArchivePath(path);
			}
			catch (IOException e)
			{
				RethrowError(e);
			}
		}

		/// <summary>
		/// Sets each entry's timestamp and compressed size to -1 and leaves all other entry data as
		/// it is.
		/// </summary>
		protected internal void IsSynchronizeEvents()
		{
			for (int i = 0; i < entries.CountItems(); i++)
			{
				((TarEntry)entries.ItemAt(i)).SetTimestamp(-1L);
				((TarEntry)entries.ItemAt(i)).SetCompressedSize(-1L);
			}
		}

		/// <summary>
		/// State 3 means processEntries is running, so renaming is refused. Any other state except
		/// 2 first finishes the operation and clears the cached sizes.
		/// </summary>
		public void setEntryName(int index, string value)
		{
			if (State == 3)
			{
				ThrowError(125, "Component is busy.");
			}

			try
			{
				if (State != 2)
				{
					base.FinishOperation();
					IsSynchronizeEvents();
				}

				// An index outside 0..count-1 raises error 117 before any cast is attempted.
				if (index < 0 || index >= entries.CountItems())
				{
					ThrowError(117, "Index out of range.");
				}

				((TarEntry)entries.ItemAt(index)).SetEntryName(StripDrive(value));
			}
			catch (IOException e)
			{
				RethrowError(e);
			}
		}

		/// <summary>
		/// Replaces the whole '|'-separated exclusion pattern string; nothing is appended.
		/// </summary>
		public void AsComparable(string filter)
		{
			if (base.EnsureMasterThread())
				ThrowError(125, "Component is busy.");
			excludedFiles = filter;
		}

		/// <summary>
		/// This EnsureMasterThread hides the base one and returns the exclusion pattern, so the
		/// busy checks in this class call base.EnsureMasterThread explicitly.
		/// </summary>
		public new string EnsureMasterThread()
		{
			return excludedFiles;
		}

		private void setExcludedAttributes(int attributes)
		{
			if (base.EnsureMasterThread())
				ThrowError(125, "Component is busy.");
			excludedAttributes = attributes;
		}

		/// <summary>
		/// Tries a numeric mask first. If parsing throws for any reason, the text is read as
		/// letters instead, so "HS" gives 2|4 = 6.
		/// </summary>
		private void parseExcludedAttributes(string attributesStr)
		{
			int val;

			try
			{
				val = NumberParser.W(attributesStr);
				setExcludedAttributes(val);
			}
			catch (Exception)
			{
				int flags = 0;
				attributesStr = AesCipher.ToUpperText(attributesStr, 554, 513);
				if (CertificateStore4.FindCharIndex(attributesStr, 'H', 'y', 'q') != -1)
					flags |= 2;
				if (CertificateStore4.FindCharIndex(attributesStr, 'S', '̩', '̡') != -1)
					flags |= 4;
				if (CertificateStore4.FindCharIndex(attributesStr, 'A', 'Ǌ', 'ǂ') != -1)
					flags |= 32;
				if (CertificateStore4.FindCharIndex(attributesStr, 'R', 'ȥ', 'ȭ') != -1)
					flags |= 1;
				setExcludedAttributes(flags);
			}
		}

		/// <summary>
		/// Rebuilds the letter form of the mask in the order H, S, A, R; for example, mask 33
		/// (32|1) gives "AR".
		/// </summary>
		public string GetMasterThread()
		{
			string result = "";
			if ((excludedAttributes & 2) == 2)
				result = MessageFormat.x(result, "H", 'Ǽ', 'Ǩ');
			if ((excludedAttributes & 4) == 4)
				result = MessageFormat.x(result, "S", 'ʼ', 'ʨ');
			if ((excludedAttributes & 32) == 32)
				result = MessageFormat.x(result, "A", 'ï', 'û');
			if ((excludedAttributes & 1) == 1)
				result = result + "R";
			return result;
		}

		/// <summary>
		/// Pending stores the extract-files-only setting. processEntries uses it to cut each full
		/// path down to its file name.
		/// </summary>
		public bool PopMasterThread()
		{
			return Pending;
		}

		public void setExtractFilesOnly(bool value)
		{
			Pending = value;
		}

		public void setOverwriteExisting(bool value)
		{
			OverwriteExisting = value;
		}

		public bool IsAbsoluteTimeout()
		{
			return OverwriteExisting;
		}

		public void setRecurseSubdirectories(bool value)
		{
			if (base.EnsureMasterThread())
				ThrowError(125, "Component is busy.");
			recurseSubdirectories = value;
		}

		/// <summary>
		/// Returns the recursion flag; nothing is closed.
		/// </summary>
		public bool Close()
		{
			return recurseSubdirectories;
		}

		/// <summary>
		/// The normalized value is stored first, and the separator check then looks at the raw
		/// argument. "out" becomes "out" plus NativeSeparator, while "" stays empty.
		/// </summary>
		public new virtual void GetDirectory(string newFileName)
		{
			_filename = NormalizePath(newFileName);
			if (!(StringMatcher.StringEquals(newFileName, "", 'ŧ', 'ų') || endsWithSeparator(newFileName)))
			{
				_filename += NativeSeparator;
			}
		}

		public string UpdateLastTick()
		{
			return _filename;
		}

		/// <summary>
		/// Handles three keys. When GetFlag is true the current value is returned; otherwise the
		/// entry's value is applied and "" is returned. Any other key goes to the base class.
		/// </summary>
		protected internal override string GetConfigValue(ConfigEntry entry)
		{
			string value;
			if (entry.Matches("excludedattributes"))
			{
				if (entry.GetFlag())
				{
					value = MessageFormat.x("", GetMasterThread(), 'ž', 'Ū');
				}
				else
				{
					parseExcludedAttributes(entry.GetValueText());
					value = "";
				}
			}
			else if (entry.Matches("GuiAvailable"))
			{
				if (entry.GetFlag())
				{
					// This branch casts the object to ExpectSession, so it works only when the
					// concrete type is one.
					value = EntryContext.j<object, object>("", ((ExpectSession)this).GetSyncRoot(), 222, 243);
				}
				else
				{
					SetBlocking(entry.ParseBool());
					value = "";
				}
			}
			else if (entry.Matches("ExtractFilesOnly"))
			{
				if (entry.GetFlag())
				{
					value = EntryContext.j<object, object>("", PopMasterThread(), 660, 697);
				}
				else
				{
					setExtractFilesOnly(entry.ParseBool());
					value = "";
				}
			}
			else
			{
				value = base.GetConfigValue(entry);
			}
			return value;
		}

		/// <summary>
		/// Joins the name onto the output folder only when the name is non-empty and WriteToFile is
		/// set. The joined path must stay inside that folder.
		/// </summary>
		protected internal bool extractFileEntry(string fileName, string entryName, ByteSink data, long modifiedTime, int index)
		{
			if (!(StringMatcher.StringEquals(fileName, "", '*', '>') || !WriteToFile))
			{
				fileName = MessageFormat.x(_filename, fileName, 'h', '|');
				if (!isInsideFolder(_filename, fileName))
					throw new CodecException(112, "Can't write file " + fileName + ": the path is outside the output folder.");
				EnsureDirectory(fileName);
				// An existing directory at the target is accepted only for an entry name ending in
				// '/'. Such a directory entry just gets its write time set and counts as written.
				if (isDirectory(fileName))
				{
					if (!SetOfAttributeValues.ValueEndsWith(entryName, "/", 268, 'ĵ'))
						throw new CodecException(112, RsaRawKey.ConcatStrings("Can't write file ", fileName, ": a directory of that name already exists.", 'ļ', 295));
					// this is a directory entry
					new FileHandle(fileName).SetLastWriteTicks(modifiedTime);
					return true;
				}
			}

			try
			{
				// All other targets go to WriteEntry. The final return false is reached only if
				// RethrowError returns.
				return WriteEntry(fileName, entryName, data, modifiedTime, index);
			}
			catch (IOException stex)
			{
				RethrowError(stex);
			}
			return false;
		}

		/// <summary>
		/// Both paths are resolved with Path.GetFullPath, and an empty folder means the current
		/// directory. The separator added to the root means "C:\out" does not accept
		/// "C:\outside\x". Any exception counts as outside.
		/// </summary>
		private bool isInsideFolder(string folder, string path)
		{
			try
			{
				string root = Path.GetFullPath(folder.Length == 0 ? "." : folder);
				if (!endsWithSeparator(root))
					root += Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(path);
				return pathStartsWith(full, root);
			}
			catch (Exception)
			{
				return false;
			}
		}

		#region "Filter"
		/// <summary>
		/// Returns true to exclude. An entry with an empty full path is never excluded. Otherwise
		/// the attribute mask, the archive's own file and the exclusion patterns (with resolved
		/// paths) are checked in that order.
		/// </summary>
		protected internal bool filterEntry(int index)
		{
			if (StringMatcher.StringEquals(((TarEntry)entries.ItemAt(index)).GetFullPath(), "", 'ŏ', 'ś'))
			{
				return false;
			}
			// the file is excluded
			if ((excludedAttributes & ((TarEntry)entries.ItemAt(index)).GetUserId()) != 0)
			{
				return true;
			}
			if (!StringMatcher.StringEquals(ArchivePath, "", 'Ο', '\u038B'))
			{
				string entryPath = new FileHandle(((TarEntry)entries.ItemAt(index)).GetFullPath()).GetExistingPath();
				string archivePath = new FileHandle(ArchivePath).GetExistingPath();
				if (StringMatcher.StringEquals(entryPath, archivePath, 'ɪ', 'ɾ'))
				{
					return true;
				}
			}
			return matchesFilter(((TarEntry)entries.ItemAt(index)).GetFullPath(), excludedFiles, true);
		}

		/// <summary>
		/// Returns true to skip. An entry backed by a parent stream needs a non-empty entry name,
		/// or error 124 is thrown. An empty file name is skipped. A path that IsFile does not
		/// confirm is test-opened, and an open failure goes through ConfirmOrThrow with code 111.
		/// </summary>
		protected internal bool verifyLocalFile(string filename, int index)
		{
			if (((TarEntry)entries.ItemAt(index)).GetParent() != null)
			{
				if (ConfigurationRecord.GetHeaderIndex(((TarEntry)entries.ItemAt(index)).GetEntryName(), 357, 367) == 0)
					throw new CodecException(124, "Must specify a compressed name when using the InputStream functionality.");
				return false;
			}
			if (StringMatcher.StringEquals(filename, "", '\u0005', '\u0011'))
			{
				return true;
			}
			if (new FileHandle(filename).IsFile())
			{
				return false;
			}
			try
			{
				DeflateReader reader = new DeflateReader(filename);
				reader.Close();
			}
			catch (IOException)
			{
				ConfirmOrThrow("Could not open file for read.", 111, index, filename);
				return true;
			}
			return false;
		}
		#endregion "filter"

		/// <summary>
		/// Gives unnamed entries their file name and records selected[i] = !filterEntry(i).
		/// TotalBytes adds the parent stream's Available() for stream entries and the compressed
		/// size for the rest.
		/// </summary>
		protected internal override bool RunOperation()
		{
			bool excluded;

			if (base.EnsureMasterThread())
				ThrowError(125, "Component is busy.");
			base.FinishOperation();

			TotalBytes = 0L;
			if (selected.Length < entries.CountItems())
				selected = new bool[entries.CountItems()];

			if (!base.RunOperation())
				return false;
			for (int i = 0; i < entries.CountItems(); i++)
			{
				if (StringMatcher.StringEquals(((TarEntry)entries.ItemAt(i)).GetEntryName(), "", 'Ʉ', 'ɐ'))
				{
					((TarEntry)entries.ItemAt(i)).SetEntryName(GetFileNameOnly(((TarEntry)entries.ItemAt(i)).GetFullPath()));
				}
				excluded = filterEntry(i);
				selected[i] = !excluded;
				if (!excluded)
				{
					if (((TarEntry)entries.ItemAt(i)).GetParent() != null)
						TotalBytes += ((TarEntry)entries.ItemAt(i)).GetParent().Available();
					else
						TotalBytes += ((TarEntry)entries.ItemAt(i)).GetCompressedSize();
				}
			}
			return true;
		}

		/// <summary>
		/// In listing mode (extract false) no entry starts out skipped. In extract mode the
		/// selected array decides.
		/// </summary>
		private void processEntries(bool extract)
		{
			State = 3;
			for (int i = 0; i < entries.CountItems(); i++)
			{
				if (Aborted)
					break;

				// The one-element array lets ReportFailure change the skip decision for this
				// entry.
				bool[] skip = new bool[1];
				skip[0] = extract ? !selected[i] : false;
				ReportFailure(i, skip);
				if (skip[0])
					continue; // The entry is filtered out in events.

				// The attribute mask is checked again here because listing mode never ran
				// filterEntry.
				if ((((TarEntry)entries.ItemAt(i)).GetUserId() & excludedAttributes) != 0)
					continue;

				PrepareEntry(i);
				try
				{
					if (PopMasterThread())
					{
						((TarEntry)entries.ItemAt(i)).SetFullPath(GetFileNameOnly(((TarEntry)entries.ItemAt(i)).GetFullPath()));
					}
					ExtractEntry(i);
				}
				catch (CodecException e)
				{
					// State drops to 1 while ConfirmOrThrow runs and returns to 3 if the loop
					// continues. NotifyStage still runs for failed entries.
					State = 1;
					ConfirmOrThrow(e.GetDescription(), e.GetCode(), i, ((TarEntry)entries.ItemAt(i)).GetFullPath());
					State = 3;
				}
				NotifyStage(i);
			}
			State = 1;
		}

		/// <summary>
		/// Per-entry hook with no default behaviour, called just before ExtractEntry.
		/// </summary>
		protected internal virtual void PrepareEntry(int index)
		{
		}

		/// <summary>
		/// Opens the archive if State is not 1, then flushes and resets the counters. In extract
		/// mode an entry is selected when its entry name matches filter and does not match
		/// excludedFiles, compared without resolving paths.
		/// </summary>
		private void processArchive(bool extract, string filter)
		{
			if (base.EnsureMasterThread())
				ThrowError(125, "Component is busy.");
			try
			{
				Aborted = false;
				if (State != 1)
					Open();
				Flush();
				BytesProcessed = 0L;
				TotalBytes = 0L;
				if (extract)
				{
					if (selected.Length < entries.CountItems())
						selected = new bool[entries.CountItems()];
					for (int i = 0; i < entries.CountItems(); i++)
					{
						if (matchesFilter(((TarEntry)entries.ItemAt(i)).GetEntryName(), filter, false))
							selected[i] = !matchesFilter(((TarEntry)entries.ItemAt(i)).GetEntryName(), excludedFiles, false);
						else
							selected[i] = false;
						if (selected[i])
							TotalBytes += ((TarEntry)entries.ItemAt(i)).GetCompressedSize();
					}
				}
				else
				{
					for (int i = 0; i < entries.CountItems(); i++)
						TotalBytes += ((TarEntry)entries.ItemAt(i)).GetCompressedSize();
				}
				processEntries(extract);
				Commit();
			}
			catch (Exception e)
			{
				// On any failure the entry list is cleared and the operation finished before the
				// error is rethrown.
				CommandDispatcher.ClearCollection<ArrayList>(entries, '?', 'W');
				base.FinishOperation();
				RethrowError(e);
			}
		}

		/// <summary>
		/// Listing pass with no filter, so processEntries visits every entry.
		/// </summary>
		public virtual void RaiseInterrupted()
		{
			processArchive(false, "");
		}

		public virtual void TryParseInt(string filter)
		{
			processArchive(true, filter);
		}

		/// <summary>
		/// When no handle is passed, one is built and isFolder comes from IsFile. The archive file
		/// and paths already in existingPaths are skipped.
		/// </summary>
		protected internal void addFileEntry(string filePath, string entryName, TrackedArrayList existingPaths, FileHandle file, bool isFolder, bool recurse)
		{
			if (file == null)
			{
				file = new FileHandle(filePath);
				isFolder = file.IsFile();
			}
			string fullPath = file.GetExistingPath();
			// never add the archive itself
			if (!StringMatcher.StringEquals(ArchivePath, "", 'ž', 'Ū'))
			{
				string archivePath = new FileHandle(ArchivePath).GetExistingPath();
				if (StringMatcher.StringEquals(fullPath, archivePath, 'ː', '˄'))
					return;
			}
			if (NoMoreElementsException.ContainsItem<object, ArrayList>(existingPaths, fullPath, 332, 'į'))
				return;

			// A folder gets its own entry only when its entry name is non-empty. The next lines
			// fill in the last item of entries.
			if (!isFolder || ConfigurationRecord.GetHeaderIndex(entryName, 569, 563) > 0)
			{
				ResetEntries();
				((TarEntry)entries.ItemAt(entries.CountItems() - 1)).SetEntryName(entryName);
				((TarEntry)entries.ItemAt(entries.CountItems() - 1)).SetFullPath(filePath);
				int attributes = ReadEntryAttributes(file, isFolder);
				((TarEntry)entries.ItemAt(entries.CountItems() - 1)).SetUserId(new NumberParser(attributes).y());
			}

			// Each child is added with a null handle, so its folder status is read again. Child
			// names are built by joining with appendSeparator.
			if (isFolder && recurse)
			{
				FileHandle folder = file.CloneExisting();
				string[] names = folder.GetFileNames();
				if (names == null)
					return;
				for (int i = 0; i < names.Length; i++)
				{
					addFileEntry(MessageFormat.x(appendSeparator(filePath), names[i], 'ʷ', 'ʣ'),
						MessageFormat.x(appendSeparator(entryName), names[i], 'ǆ', 'ǒ'),
						existingPaths, null, false, recurse);
				}
			}
		}

		protected internal virtual void ResetEntries()
		{
			CollectionHelper.K<ArrayList, object>(entries, new TarEntry(), 383, 268);
		}

		/// <summary>
		/// "" stays "", "docs/" is returned unchanged, and "docs" gets NativeSeparator appended.
		/// </summary>
		private static string appendSeparator(string path)
		{
			if (ConfigurationRecord.GetHeaderIndex(path, 824, 818) == 0)
				return "";
			char last = ByteSink.D(path, ConfigurationRecord.GetHeaderIndex(path, 850, 856) - 1, 806, '̭');
			if (last == NativeSeparator || last == '/')
				return path;
			return path + NativeSeparator;
		}

		/// <summary>
		/// An empty directory means ".". Subfolders are used only when recursion is on: a matching
		/// folder is added as its own entry, and every subfolder is then searched with prefix +
		/// name + '/'. Files are added when their name matches the pattern.
		/// </summary>
		protected internal void addDirectoryEntries(string pattern, string directory, string entryPrefix, TrackedArrayList existingPaths)
		{
			if (StringMatcher.StringEquals(directory, "", 'Ͷ', '͢'))
				directory = ".";
			FileHandle folder = new FileHandle(directory).CloneExisting();
			string[] names = folder.GetFileNames();
			if (names == null)
				return;
			for (int i = 0; i < names.Length; i++)
			{
				if (Aborted)
					break;
				// Called once per listed name, and Aborted is checked on each pass, so a long scan
				// can stop between items.
				WaitTimeout(0);
				string path = directory;
				char last = ByteSink.D(directory, ConfigurationRecord.GetHeaderIndex(directory, 948, 958) - 1, 705, 'ˊ');
				if (!(last == NativeSeparator || last == '/'))
					path = EntryContext.j<object, object>(path, NativeSeparator, 669, 688);
				path = MessageFormat.x(path, names[i], 'ʃ', 'ʗ');
				FileHandle file = new FileHandle(path);
				bool isFolder = file.IsFile();
				if (isFolder)
				{
					if (recurseSubdirectories)
					{
						if (matchesWildcard(names[i], pattern))
							addFileEntry(path, RsaPrivateKey.ConcatValues<object, object, object>(entryPrefix, names[i], '/', 'ͫ', '̚'), existingPaths, file, isFolder, false);
						addDirectoryEntries(pattern, path, RsaPrivateKey.ConcatValues<object, object, object>(entryPrefix, names[i], '/', 'Ɇ', 'ȷ'), existingPaths);
					}
				}
				else
				{
					if (matchesWildcard(names[i], pattern))
						addFileEntry(path, MessageFormat.x(entryPrefix, names[i], 'ͤ', 'Ͱ'), existingPaths, file, isFolder, false);
				}
			}
		}

		/// <summary>
		/// A plain path is added directly, using the recursion setting. A wildcard path such as
		/// "src\*.cs" is split by GetFileNameOnly and base.GetDirectory into the pattern "*.cs" and
		/// the folder "src".
		/// </summary>
		protected internal void addMatchingFiles(string path, TrackedArrayList existingPaths)
		{
			if (!hasWildcard(path))
				addFileEntry(path, GetFileNameOnly(path), existingPaths, null, false, recurseSubdirectories);
			else
				addDirectoryEntries(GetFileNameOnly(path), base.GetDirectory(path), "", existingPaths);
		}

		/// <summary>
		/// Resolved paths of the current entries, so files already in the list are not added again.
		/// </summary>
		private TrackedArrayList collectEntryPaths()
		{
			TrackedArrayList paths = new TrackedArrayList();
			for (int i = 0; i < entries.CountItems(); i++)
			{
				CollectionHelper.K<ArrayList, object>(paths, new FileHandle(((TarEntry)entries.ItemAt(i)).GetFullPath()).GetExistingPath(), 306, 321);
			}
			return paths;
		}

		/// <summary>
		/// Each '|'-separated pattern is added in turn. Abort stops the loop and then does a full
		/// Reset, discarding the entries gathered so far.
		/// </summary>
		public void ParseIntSafe(string files)
		{
			if (base.EnsureMasterThread())
				ThrowError(125, "Component is busy.");
			try
			{
				base.FinishOperation();
				TrackedArrayList existingPaths = collectEntryPaths();
				// several patterns may be separated by |
				CharTableA tokens = new CharTableA(files, "|");
				while (tokens.P() && !Aborted)
				{
					addMatchingFiles(SignerInfoHandler.NormalizeText(tokens.N(), 182, 237), existingPaths);
				}
				if (Aborted)
					Reset();
			}
			catch (IOException e)
			{
				RethrowError(e);
			}
		}

		/// <summary>
		/// Restores the constructor defaults, clears the archive path, the output folder and the
		/// entries, and clears Aborted last.
		/// </summary>
		public virtual void Reset()
		{
			SetArchivePath("");
			CommandDispatcher.ClearCollection<ArrayList>(entries, '4', '\\');
			setExcludedAttributes(0);
			SetSilentMode(false);
			base.BoolToString(false);
			AsComparable("");
			GetDirectory("");
			setOverwriteExisting(true);
			setRecurseSubdirectories(true);
			SetEncodingName("");
			Aborted = false;
		}

		public override void Release(bool disposing)
		{
			Reset();
			base.Release(disposing);
		}

		/// <summary>
		/// Empty tokens are skipped. With resolvePaths, the directory parts of the filter and the
		/// path are replaced by their resolved forms, and a token whose folder cannot be resolved
		/// is skipped.
		/// </summary>
		protected internal bool matchesFilter(string path, string filters, bool resolvePaths)
		{
			CharTableA tokens = new CharTableA(filters, "|");
			while (tokens.P())
			{
				string filter = SignerInfoHandler.NormalizeText(tokens.N(), 94, 5);
				if (ConfigurationRecord.GetHeaderIndex(filter, 944, 954) == 0)
					continue;

				if (resolvePaths)
				{
					if (!StringMatcher.StringEquals(base.GetDirectory(filter), "", '.', ':'))
					{
						try
						{
							string folder = new FileHandle(base.GetDirectory(filter)).GetExistingPath();
							if (!endsWithSeparator(folder))
								folder = EntryContext.j<object, object>(folder, NativeSeparator, 403, 446);
							filter = MessageFormat.x(folder, GetFileNameOnly(filter), '̆', '̒');
						}
						catch (IOException)
						{
							continue;
						}
					}
					if (!StringMatcher.StringEquals(base.GetDirectory(path), "", 'Ϲ', 'ϭ'))
					{
						try
						{
							string folder = new FileHandle(base.GetDirectory(path)).GetExistingPath();
							if (!endsWithSeparator(folder))
								folder = EntryContext.j<object, object>(folder, NativeSeparator, 585, 612);
							path = MessageFormat.x(folder, GetFileNameOnly(path), 'Σ', 'η');
						}
						catch (IOException)
						{
							continue;
						}
					}
				}

				if (pathEquals(path, filter))
					return true;

				// A filter ending in a separator names a folder. A path at least as long as the
				// filter matches when its leading part equals the filter. A shorter path matches
				// if adding "\" or "/" gives the filter, so "docs" matches "docs/".
				if (endsWithSeparator(filter))
				{
					if (!(ConfigurationRecord.GetHeaderIndex(filter, 409, 403) > ConfigurationRecord.GetHeaderIndex(path, 227, 233)))
					{
						if (pathEquals(TextConverter.Substring(path, 0, ConfigurationRecord.GetHeaderIndex(filter, 944, 954)), filter))
							return true;
					}
					else if (!endsWithSeparator(path))
					{
						if (pathEquals(MessageFormat.x(path, "\\", 'ά', 'θ'), filter) || pathEquals(MessageFormat.x(path, "/", 'Í', 'Ù'), filter))
							return true;
					}
				}

				// A filter with a folder part needs the same folder, or a subfolder when recursion
				// is on and the filter has a wildcard. The name must then be non-empty and match
				// the wildcard. A bare filter such as "*.tmp" is tested against the path's file
				// name only.
				string filterName = GetFileNameOnly(filter);
				if (!StringMatcher.StringEquals(filterName, filter, 'Ř', 'Ō'))
				{
					if (pathEquals(base.GetDirectory(filter), base.GetDirectory(path)) ||
						(recurseSubdirectories && pathStartsWith(base.GetDirectory(path), base.GetDirectory(filter)) && hasWildcard(filter)))
					{
						string name = GetFileNameOnly(path);
						if (ConfigurationRecord.GetHeaderIndex(name, 201, 195) > 0 && matchesWildcard(name, filterName))
							return true;
					}
				}
				else
				{
					if (hasWildcard(filter) && matchesWildcard(GetFileNameOnly(path), filter))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When UsesForwardSlash is false, both strings go through ToUpperText before the ordinal
		/// Equals.
		/// </summary>
		protected internal bool pathEquals(string first, string second)
		{
			if (!UsesForwardSlash)
			{
				first = AesCipher.ToUpperText(first, 1014, 989);
				second = AesCipher.ToUpperText(second, 808, 771);
			}
			return first.Equals(second);
		}

		protected internal bool pathStartsWith(string path, string prefix)
		{
			if (!UsesForwardSlash)
			{
				path = AesCipher.ToUpperText(path, 648, 675);
				prefix = AesCipher.ToUpperText(prefix, 495, 452);
			}
			return path.StartsWith(prefix);
		}

		protected internal bool matchesWildcard(string name, string pattern)
		{
			if (!UsesForwardSlash)
			{
				name = AesCipher.ToUpperText(name, 212, 255);
				pattern = AesCipher.ToUpperText(pattern, 518, 557);
			}
			return WildcardMatcher.MatchWildcard(name, pattern);
		}

		/// <summary>
		/// Maps only 'a'..'z', by subtracting 32; for example 'q' (113) becomes 'Q' (81).
		/// </summary>
		private char toUpperChar(char ch)
		{
			if (ch >= 'a' && ch <= 'z')
				return (char)((byte)ch - 32);
			return ch;
		}

		/// <summary>
		/// Counts '?', '*' and '&lt;' as wildcard characters.
		/// </summary>
		protected internal bool hasWildcard(string path)
		{
			for (int i = 0; i < ConfigurationRecord.GetHeaderIndex(path, 803, 809); i++)
			{
				char ch = ByteSink.D(path, i, 180, '¿');
				if (ch == '?' || ch == '*' || ch == '<')
					return true;
			}
			return false;
		}

		/// <summary>
		/// The result comes from FileHandle.IsFile.
		/// </summary>
		protected internal bool isDirectory(string path)
		{
			return new FileHandle(path).IsFile();
		}

		/// <summary>
		/// Accepts either separator on every platform; an empty string gives false.
		/// </summary>
		protected internal bool endsWithSeparator(string path)
		{
			if (ConfigurationRecord.GetHeaderIndex(path, 220, 214) == 0)
				return false;
			char last = ByteSink.D(path, ConfigurationRecord.GetHeaderIndex(path, 438, 444) - 1, 1010, 'Ϲ');
			return last == '/' || last == '\\';
		}

		protected internal bool endsWithDirectoryWildcard(string path)
		{
			if (ConfigurationRecord.GetHeaderIndex(path, 903, 909) < 2)
				return false;
			char last = ByteSink.D(path, ConfigurationRecord.GetHeaderIndex(path, 276, 286) - 1, 1014, 'Ͻ');
			char previous = ByteSink.D(path, ConfigurationRecord.GetHeaderIndex(path, 286, 276) - 2, 295, 'Ĭ');
			return last == '*' && (previous == '/' || previous == '\\');
		}

		protected internal static int toSmallest = 256;
	}
}
