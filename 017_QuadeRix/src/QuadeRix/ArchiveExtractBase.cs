/*
 * Gathers files and folders as TarEntry items and hands each one to a subclass's ProcessEntry.
 * ExtractFromList splits a '|' list and walks folders through ExtractSingle, ExtractMatches and
 * ProcessDirectory; all of them share one list of full paths that is checked before each add. Run
 * then fills EntryFlags and the byte total jly, and ProcessEntries visits the entries in list
 * order. Pattern tests in ShouldOverwriteFile decide which entries are excluded or selected, and
 * ExtractFile refuses paths that leave CurrentPath. Setters that change run options first call H()
 * and report code 125 when it returns true.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using MelmeTro;



namespace QuadeRix
{
	abstract class ArchiveExtractBase : BaseComponent
	{
		/// <summary>
		/// Destination folder that ExtractFile joins relative names onto; SetCurrentPath keeps it
		/// ending in a separator unless it is empty.
		/// </summary>
		protected internal string CurrentPath = "";

		/// <summary>
		/// Holds only TarEntry items: every reader casts each item to TarEntry.
		/// </summary>
		protected internal UntypedList Entries = new UntypedList();
		/// <summary>
		/// Selection flag per entry, indexed like Entries. It is only replaced when it is shorter
		/// than Entries, so it can be longer and keep stale values past the last entry.
		/// </summary>
		protected internal bool[] EntryFlags = new bool[0];

		internal bool Initialized;
		protected internal bool RecurseSubfolders = true;
		protected internal string SourcePath = "";
		/// <summary>
		/// Bit mask: 2 for H, 4 for S, 32 for A and 1 for R. It is ANDed with each entry's
		/// GetAttempts value, and any shared bit makes ProcessEntries skip that entry.
		/// </summary>
		protected internal int OptionFlags = 0;

		private bool overwriteAll = false;

		internal string DestinationPath;

		protected internal static int BufferSize = 256;

		internal int OperationCode;

		/// <summary>
		/// Called by ProcessEntries once for each entry that is not skipped. A ProtocolException
		/// thrown here is reported for that entry and the loop goes on; any other exception ends
		/// the whole run through Run's catch.
		/// </summary>
		protected internal abstract void ProcessEntry(int index);

		public ArchiveExtractBase(object container) : base(container)
		{
			// GetTolerateErrors returns this value, so a new component starts with it true, the
			// same value ResetState restores.
			jlw = true;
		}

		public abstract void Prepare();

		/// <summary>
		/// Run calls this only when B is not 1.
		/// </summary>
		public abstract void PrepareRun();

		/// <summary>
		/// Run calls this before the byte totals are reset and recomputed.
		/// </summary>
		protected internal abstract void OnBeforeRun();

		/// <summary>
		/// Reached only when ProcessEntries returns normally; Run's catch skips it.
		/// </summary>
		protected internal abstract void OnAfterRun();

		public override void Extract(string archive)
		{
			if (H())
			{
				base.q(125, "Component is busy.");
			}
			try
			{
				// Clears each entry's header position and size before the base extraction starts;
				// IOExceptions from any of these steps go to j.
				ResetEntries();
				v();
				base.Extract(archive);
			}
			catch (IOException ex)
			{
				j(ex);
			}
		}

		/// <summary>
		/// Sets header position and default size to -1 on every entry, so the next pass starts
		/// without stored offsets.
		/// </summary>
		protected internal void ResetEntries()
		{
			for (int index = 0; index < Entries.CountItems(); index++)
			{
				TarEntry entry = (TarEntry)Entries.GetAt(index);
				entry.SetHeaderPosition(-1L);
				entry.SetDefaultSize(-1L);
			}
		}

		public void SetEntryPath(int index, string path)
		{
			// The check is on B == 3, the value ProcessEntries sets while its loop runs, rather
			// than on H().
			if (B == 3)
			{
				base.q(125, "Component is busy.");
			}
			try
			{
				// Unless B is 2, v() and ResetEntries run before the rename.
				if (B != 2)
				{
					v();
					ResetEntries();
				}
				if (!(index >= 0 && index < Entries.CountItems()))
				{
					// Valid indexes are 0 to CountItems() - 1; anything else raises code 117.
					base.q(117, "Index out of range.");
				}
				((TarEntry)Entries.GetAt(index)).SetHeaderName(X(path));
			}
			catch (IOException ex)
			{
				j(ex);
			}
		}

		public void SetSourcePath(string value)
		{
			if (H())
			{
				base.q(125, "Component is busy.");
			}
			this.SourcePath = value;
		}

		public string GetSourcePath()
		{
			return this.SourcePath;
		}

		private void SetOptionFlags(int value)
		{
			if (H())
			{
				base.q(125, "Component is busy.");
			}
			OptionFlags = value;
		}

		/// <summary>
		/// Passes the result of KeyHash.HashString(value) to SetOptionFlags. If that throws, the
		/// text is trimmed and scanned for letters instead: "HR" gives 2 | 1 = 3.
		/// </summary>
		private void ParseOptionFlags(string value)
		{
			try
			{
				SetOptionFlags(KeyHash.HashString(value));
			}
			catch (Exception)
			{
				int flags = 0;
				value = EnumParser.TrimText<string>(value, 172, 165);
				if (SocketSupport.IndexOfChar<string>(value, 'H', 183, 241) != -1)
				{
					flags |= 2;
				}
				if (SocketSupport.IndexOfChar<string>(value, 'S', 269, 331) != -1)
				{
					flags |= 4;
				}
				if (SocketSupport.IndexOfChar<string>(value, 'A', 972, 906) != -1)
				{
					flags |= 32;
				}
				if (SocketSupport.IndexOfChar<string>(value, 'R', 922, 988) != -1)
				{
					flags |= 1;
				}
				SetOptionFlags(flags);
			}
		}

		/// <summary>
		/// Inverse of the letter parsing in ParseOptionFlags, adding letters in the order H, S, A,
		/// R. For example, flags 3 (2 | 1) produce H followed by R, and bits outside 1, 2, 4 and 32
		/// are ignored.
		/// </summary>
		public string BuildOptionString()
		{
			string result = "";
			if ((OptionFlags & 2) == 2)
			{
				result = PathAndCryptoSupport.JoinPaths<string, string>(result, "H", 630, 593);
			}
			if ((OptionFlags & 4) == 4)
			{
				result = PathAndCryptoSupport.JoinPaths<string, string>(result, "S", 412, 443);
			}
			if ((OptionFlags & 32) == 32)
			{
				result = PathAndCryptoSupport.JoinPaths<string, string>(result, "A", 823, 784);
			}
			if ((OptionFlags & 1) == 1)
			{
				result = result + "R";
			}
			return result;
		}

		public bool GetOverwriteAll()
		{
			return overwriteAll;
		}

		public void SetOverwriteAll(bool value)
		{
			overwriteAll = value;
		}

		public void SetTolerateErrors(bool value)
		{
			jlw = value;
		}

		public bool GetTolerateErrors()
		{
			return jlw;
		}

		public void SetRecurseSubfolders(bool value)
		{
			if (H())
			{
				base.q(125, "Component is busy.");
			}
			RecurseSubfolders = value;
		}

		public bool GetRecurseSubfolders()
		{
			return RecurseSubfolders;
		}

		public virtual void SetCurrentPath(string path)
		{
			CurrentPath = base.c(path);
			// The test is on the path as passed in, not on the value c returned: a separator is
			// added unless path matches "" or already ends in '/' or '\'.
			if (!(TextHelper2.Matches<string, string>(path, "", 461, 506) || this.EndsWithSeparator(path)))
			{
				CurrentPath = CurrentPath + BaseComponent.V;
			}
		}

		public string GetCurrentPath()
		{
			return CurrentPath;
		}

		/// <summary>
		/// Handles three keys itself and passes every other key to the base class. For each key,
		/// reader.q() selects between returning the current value as text and storing a new value,
		/// in which case the result is "".
		/// </summary>
		protected internal override string ReadSettings(ConfigReader reader)
		{
			string result;
			if (reader.q("excludedattributes"))
			{
				if (reader.q())
				{
					result = PathAndCryptoSupport.JoinPaths<string, string>("", BuildOptionString(), 407, 432);
				}
				else
				{
					// A value that KeyHash.HashString rejects falls back to the H/S/A/R letter
					// form.
					ParseOptionFlags(reader.m());
					result = "";
				}
			}
			else if (reader.q("GuiAvailable"))
			{
				if (reader.q())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", oc(), 384, 397);
				}
				else
				{
					uOl(reader.F());
					result = "";
				}
			}
			else if (reader.q("ExtractFilesOnly"))
			{
				// This key reads and writes the overwriteAll field.
				if (reader.q())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetOverwriteAll(), 572, 561);
				}
				else
				{
					SetOverwriteAll(reader.F());
					result = "";
				}
			}
			else
			{
				result = base.ReadSettings(reader);
			}
			return result;
		}

		protected internal bool ExtractFile(string path, string entryName, InputStream input, long modified, int attributes)
		{
			// The block runs only when path does not match "" and jlr is true; otherwise path goes
			// to b unchanged.
			if (!(TextHelper2.Matches<string, string>(path, "", 878, 857) || !jlr))
			{
				path = PathAndCryptoSupport.JoinPaths<string, string>(CurrentPath, path, 649, 686);
				// The containment check runs before H(path) or any write, so an entry name such as
				// "../x" that resolves outside CurrentPath raises code 112 instead of being
				// written.
				if (!IsInsideFolder(CurrentPath, path))
				{
					throw new ProtocolException(112, "Can't write file " + path + ": it lies outside the destination folder.");
				}
				H(path);
				// An existing directory at the target is accepted only for an entry name ending in
				// "/". In that case y(modified) is applied to the directory and b is never called.
				if (IsDirectory(path))
				{
					if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(entryName, "/", 222, 'Ã'))
					{
						throw new ProtocolException(112, TransferPump.ReplaceText<string, string, string>("Can't write file ", path, ": a directory of that name already exists.", 'ʎ', 'ʅ'));
					}
					new FileInfoWrapper(path).y(modified);
					return true;
				}
			}
			try
			{
				return b(path, entryName, input, modified, attributes);
			}
			catch (IOException ex)
			{
				// IOExceptions from b are passed to j and reported to the caller as false.
				j(ex);
				return false;
			}
		}

		/// <summary>
		/// Compares fully resolved paths with trailing separators trimmed. Folder "C:\out" accepts
		/// "C:\out" and "C:\out\a.txt" but rejects "C:\outside\x", because the prefix tested is the
		/// folder plus a separator. An empty folder means the current directory, and any exception
		/// from resolving either path counts as outside.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			try
			{
				// Comparison is ordinal when BaseComponent.jlv is set and ordinal ignoring case
				// otherwise.
				StringComparison comparison = BaseComponent.jlv ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
				string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				return string.Equals(full, baseFull, comparison) || full.StartsWith(baseFull + Path.DirectorySeparatorChar, comparison);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// PrepareEntries treats a true result as exclusion. Entries with a path matching "" are
		/// never excluded. An entry is excluded when its attribute bits meet OptionFlags, when its
		/// full path equals jlz's full path, or when it matches a pattern in SourcePath.
		/// </summary>
		protected internal bool ShouldExtractEntry(int index)
		{
			TarEntry entry = (TarEntry)Entries.GetAt(index);
			if (TextHelper2.Matches<string, string>(entry.GetPath(), "", 182, 129))
			{
				return false;
			}
			if ((OptionFlags & entry.GetAttempts()) != 0)
			{
				return true;
			}
			if (!TextHelper2.Matches<string, string>(jlz, "", 874, 861))
			{
				string entryFullPath = new FileInfoWrapper(entry.GetPath()).Rx();
				string archiveFullPath = new FileInfoWrapper(jlz).Rx();
				if (TextHelper2.Matches<string, string>(entryFullPath, archiveFullPath, 32, 23))
				{
					return true;
				}
			}
			return ShouldOverwriteFile(entry.GetPath(), this.SourcePath, true);
		}

		/// <summary>
		/// A stream-backed entry must carry a header name, else code 124, and then counts as
		/// usable. For a file path, the method opens it with FileReader and calls aO to test it.
		/// Failure is reported through j with code 111 and returns true; a path matching "" also
		/// returns true, and a path where RV() is true returns false.
		/// </summary>
		protected internal bool CheckEntryInput(string path, int index)
		{
			TarEntry entry = (TarEntry)Entries.GetAt(index);
			if (entry.GetSource() != null)
			{
				if (EncodeStream.GetStringLength<string>(entry.GetHeaderName(), 988, 1003) == 0)
				{
					throw new ProtocolException(124, "Must specify a compressed name when using the InputStream functionality.");
				}
				return false;
			}
			if (TextHelper2.Matches<string, string>(path, "", 523, 572))
			{
				return true;
			}
			if (new FileInfoWrapper(path).RV())
			{
				return false;
			}
			try
			{
				FileReader reader = new FileReader(path);
				reader.aO();
			}
			catch (IOException)
			{
				j("Could not open file for read.", 111, index, path);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Recomputes EntryFlags and the byte total jly, and stops with false if
		/// base.PrepareEntries fails.
		/// </summary>
		protected internal override bool PrepareEntries()
		{
			if (H())
			{
				base.q(125, "Component is busy.");
			}
			v();
			jly = 0L;
			if (EntryFlags.Length < Entries.CountItems())
			{
				EntryFlags = new bool[Entries.CountItems()];
			}
			if (!base.PrepareEntries())
			{
				return false;
			}
			for (int index = 0; index < Entries.CountItems(); index++)
			{
				TarEntry entry = (TarEntry)Entries.GetAt(index);
				if (TextHelper2.Matches<string, string>(entry.GetHeaderName(), "", 319, 264))
				{
					// An entry without a header name gets z of its path.
					entry.SetHeaderName(z(entry.GetPath()));
				}
				bool skipped = ShouldExtractEntry(index);
				EntryFlags[index] = !skipped;
				if (!skipped)
				{
					// Stream-backed entries count au() from their source; file entries count
					// GetEffectiveSize().
					if (entry.GetSource() != null)
					{
						jly += entry.GetSource().au();
					}
					else
					{
						jly += entry.GetEffectiveSize();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// B is 3 while the loop runs and 1 afterwards. Setting i stops the loop before the next
		/// entry starts.
		/// </summary>
		private void ProcessEntries(bool selectedOnly)
		{
			B = 3;
			for (int index = 0; index < Entries.CountItems(); index++)
			{
				if (i)
				{
					break;
				}
				// One-element array so P can change the skip decision for this entry.
				bool[] skip = new bool[1];
				skip[0] = selectedOnly && !EntryFlags[index];
				this.P(index, skip);
				if (skip[0])
				{
					continue;
				}
				TarEntry entry = (TarEntry)Entries.GetAt(index);
				if ((entry.GetAttempts() & OptionFlags) != 0)
				{
					continue;
				}
				OnEntryStart(index);
				try
				{
					// With overwriteAll set, the entry's path is replaced by z of that path before
					// ProcessEntry runs.
					if (GetOverwriteAll())
					{
						entry.SetPath(z(entry.GetPath()));
					}
					ProcessEntry(index);
				}
				catch (ProtocolException ex)
				{
					// B is set to 1 around the call to j and back to 3 afterwards, and the loop
					// moves on to D and the next entry.
					B = 1;
					j(ex.GetErrorMessage(), ex.GetErrorCode(), index, entry.GetPath());
					B = 3;
				}
				D(index);
			}
			B = 1;
		}

		protected internal virtual void OnEntryStart(int index)
		{
		}

		private void Run(bool selectedOnly, string pattern)
		{
			if (H())
			{
				base.q(125, "Component is busy.");
			}
			try
			{
				i = false;
				if (B != 1)
				{
					PrepareRun();
				}
				OnBeforeRun();
				jlx = 0L;
				jly = 0L;
				if (selectedOnly)
				{
					if (EntryFlags.Length < Entries.CountItems())
					{
						EntryFlags = new bool[Entries.CountItems()];
					}
					for (int index = 0; index < Entries.CountItems(); index++)
					{
						TarEntry entry = (TarEntry)Entries.GetAt(index);
						// An entry is selected when its header name matches pattern and matches
						// nothing in SourcePath. Only selected entries add to jly.
						EntryFlags[index] = ShouldOverwriteFile(entry.GetHeaderName(), pattern, false) && !ShouldOverwriteFile(entry.GetHeaderName(), this.SourcePath, false);
						if (EntryFlags[index])
						{
							jly = jly + entry.GetEffectiveSize();
						}
					}
				}
				else
				{
					for (int index = 0; index < Entries.CountItems(); index++)
					{
						jly = jly + ((TarEntry)Entries.GetAt(index)).GetEffectiveSize();
					}
				}
				ProcessEntries(selectedOnly);
				OnAfterRun();
			}
			catch (Exception ex)
			{
				// On any failure the entry list is cleared and v() runs before j reports the
				// exception.
				ListClearer.ClearList<System.Collections.ArrayList>(Entries, '˳', 'ʠ');
				v();
				j(ex);
			}
		}

		public virtual void RunDefault()
		{
			Run(false, "");
		}

		public virtual void RunToPath(string pattern)
		{
			Run(true, pattern);
		}

		/// <summary>
		/// Adds one entry for path and, when recurse is true, one for each item below it. When info
		/// is null, the isDirectory argument is replaced by info.RV(). A directory with an empty
		/// entry name is walked but gets no entry of its own.
		/// </summary>
		protected internal void ProcessDirectory(string path, string entryName, UntypedList existing, FileInfoWrapper info, bool isDirectory, bool recurse)
		{
			if (info == null)
			{
				info = new FileInfoWrapper(path);
				isDirectory = info.RV();
			}
			string fullPath = info.Rx();
			if (!TextHelper2.Matches<string, string>(jlz, "", 889, 846))
			{
				string archiveFullPath = new FileInfoWrapper(jlz).Rx();
				if (TextHelper2.Matches<string, string>(fullPath, archiveFullPath, 891, 844))
				{
					return;
				}
			}
			// The full path is looked up in existing and then recorded there, so a path met again
			// returns early.
			if (NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(existing, fullPath, 'ϛ', 984))
			{
				return;
			}
			SessionHandler.CollectState<System.Collections.ArrayList, object>(existing, fullPath, 478, 443);
			if (!isDirectory || EncodeStream.GetStringLength<string>(entryName, 363, 348) > 0)
			{
				AddEntry();
				// Reads the last item, so an override of AddEntry must append to the end of
				// Entries.
				TarEntry entry = (TarEntry)Entries.GetAt(Entries.CountItems() - 1);
				entry.SetHeaderName(entryName);
				entry.SetPath(path);
				int attributes = y(info, isDirectory);
				entry.SetAttempts(new KeyHash(attributes).GetValue());
			}
			if (isDirectory && recurse)
			{
				string[] names = ((FileInfoWrapper)info.RR()).fQ();
				if (names == null)
				{
					return;
				}
				for (int index = 0; index < names.Length; index++)
				{
					// Children are passed with info null, so each child's directory status is
					// worked out again from its own path.
					string childPath = PathAndCryptoSupport.JoinPaths<string, string>(EnsureTrailingSeparator(path), names[index], 91, 124);
					string childEntryName = PathAndCryptoSupport.JoinPaths<string, string>(EnsureTrailingSeparator(entryName), names[index], 510, 473);
					ProcessDirectory(childPath, childEntryName, existing, null, false, recurse);
				}
			}
		}

		protected internal virtual void AddEntry()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(Entries, new TarEntry(), 325, 288);
		}

		/// <summary>
		/// "" stays "", so top-level child entry names have no leading separator; "docs" becomes
		/// "docs" plus BaseComponent.V, while "docs/" is returned unchanged.
		/// </summary>
		private static string EnsureTrailingSeparator(string path)
		{
			if (EncodeStream.GetStringLength<string>(path, 493, 474) == 0)
			{
				return "";
			}
			char last = DotStuffedReader.CharAt<string>(path, EncodeStream.GetStringLength<string>(path, 324, 371) - 1, '͍', 861);
			if (last != BaseComponent.V && last != '/')
			{
				return path + BaseComponent.V;
			}
			return path;
		}

		/// <summary>
		/// Walks one folder level and matches only the item names against pattern. With
		/// RecurseSubfolders off, subfolders are neither added nor entered. With it on, a matching
		/// subfolder is added without recursion, and every subfolder is then searched with
		/// entryPrefix extended by its name.
		/// </summary>
		protected internal void ExtractMatches(string pattern, string directory, string entryPrefix, UntypedList existing)
		{
			if (TextHelper2.Matches<string, string>(directory, "", 373, 322))
			{
				// An empty directory means the current folder.
				directory = ".";
			}
			FileInfoWrapper directoryInfo = (FileInfoWrapper)new FileInfoWrapper(directory).RR();
			string[] names = directoryInfo.fQ();
			if (names == null)
			{
				return;
			}
			for (int index = 0; index < names.Length; index++)
			{
				if (i)
				{
					return;
				}
				uOh(0);
				string path = directory;
				char last = DotStuffedReader.CharAt<string>(directory, EncodeStream.GetStringLength<string>(directory, 712, 767) - 1, 'ʠ', 688);
				if (!(last == BaseComponent.V || last == '/'))
				{
					path = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(path, BaseComponent.V, 222, 211);
				}
				path = PathAndCryptoSupport.JoinPaths<string, string>(path, names[index], 162, 133);
				FileInfoWrapper info = new FileInfoWrapper(path);
				bool isDirectory = info.RV();
				if (isDirectory)
				{
					if (RecurseSubfolders)
					{
						if (PathMatches(names[index], pattern))
						{
							ProcessDirectory(path, Asn1BitString.JoinValues<object, object, object>(entryPrefix, names[index], '/', 544, 576), existing, info, isDirectory, false);
						}
						ExtractMatches(pattern, path, Asn1BitString.JoinValues<object, object, object>(entryPrefix, names[index], '/', 376, 280), existing);
					}
				}
				else
				{
					if (PathMatches(names[index], pattern))
					{
						ProcessDirectory(path, PathAndCryptoSupport.JoinPaths<string, string>(entryPrefix, names[index], 1016, 991), existing, info, isDirectory, false);
					}
				}
			}
		}

		protected internal void ExtractSingle(string path, UntypedList existing)
		{
			// A path without wildcards is added directly, with recursion per RecurseSubfolders.
			// Otherwise z(path) is used as the pattern and S(path) as the folder to search.
			if (!HasWildcards(path))
			{
				ProcessDirectory(path, z(path), existing, null, false, RecurseSubfolders);
			}
			else
			{
				ExtractMatches(z(path), this.S(path), "", existing);
			}
		}

		/// <summary>
		/// Full paths of the current entries, used to seed the duplicate check in ExtractFromList.
		/// </summary>
		private UntypedList CollectEntryPaths()
		{
			UntypedList paths = new UntypedList();
			for (int index = 0; index < Entries.CountItems(); index++)
			{
				SessionHandler.CollectState<System.Collections.ArrayList, object>(paths, new FileInfoWrapper(((TarEntry)Entries.GetAt(index)).GetPath()).Rx(), 478, 443);
			}
			return paths;
		}

		public void ExtractFromList(string list)
		{
			if (H())
			{
				base.q(125, "Component is busy.");
			}
			try
			{
				v();
				UntypedList existing = CollectEntryPaths();
				StringTokenizer tokenizer = new StringTokenizer(list, "|");
				// Each '|' token is trimmed before it is added; setting i stops the loop, and
				// ResetState then runs.
				while (tokenizer.HasMoreTokens() && !i)
				{
					this.ExtractSingle(EnumParser.TrimText<string>(tokenizer.NextToken(), 34, 40), existing);
				}
				if (i)
				{
					ResetState();
				}
			}
			catch (IOException ex)
			{
				j(ex);
			}
		}

		/// <summary>
		/// Returns options to the values set by the field initializers and the constructor, and
		/// clears the entry list.
		/// </summary>
		public virtual void ResetState()
		{
			Extract("");
			ListClearer.ClearList<System.Collections.ArrayList>(Entries, '̓', '̐');
			SetOptionFlags(0);
			base.I(false);
			b(false);
			SetSourcePath("");
			SetCurrentPath("");
			this.SetTolerateErrors(true);
			SetRecurseSubfolders(true);
			o("");
			i = false;
		}

		public override void CloseComponent(bool disposing)
		{
			ResetState();
			base.CloseComponent(disposing);
		}

		/// <summary>
		/// Returns true when path matches any '|' pattern; empty patterns are skipped. A pattern
		/// ending in a separator matches the folder and all paths under it. For example, "logs/"
		/// matches "logs/a.txt" through the prefix compare and "logs" through the path plus "/"
		/// retry.
		/// </summary>
		protected internal bool ShouldOverwriteFile(string path, string patterns, bool resolvePaths)
		{
			StringTokenizer tokenizer = new StringTokenizer(patterns, "|");
			while (tokenizer.HasMoreTokens())
			{
				string pattern = EnumParser.TrimText<string>(tokenizer.NextToken(), 437, 447);
				if (EncodeStream.GetStringLength<string>(pattern, 555, 540) == 0)
				{
					continue;
				}
				// When resolvePaths is true, the pattern and the path are each rebuilt from the
				// resolved S part plus a separator and their z part. An IOException while doing so
				// skips that pattern.
				if (resolvePaths)
				{
					if (!TextHelper2.Matches<string, string>(this.S(pattern), "", 182, 129))
					{
						try
						{
							string folder = new FileInfoWrapper(this.S(pattern)).Rx();
							if (!this.EndsWithSeparator(folder))
							{
								folder = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(folder, BaseComponent.V, 29, 16);
							}
							pattern = PathAndCryptoSupport.JoinPaths<string, string>(folder, z(pattern), 955, 924);
						}
						catch (IOException)
						{
							continue;
						}
					}
					if (!TextHelper2.Matches<string, string>(this.S(path), "", 387, 436))
					{
						try
						{
							string folder = new FileInfoWrapper(this.S(path)).Rx();
							if (!this.EndsWithSeparator(folder))
							{
								folder = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(folder, BaseComponent.V, 1005, 992);
							}
							path = PathAndCryptoSupport.JoinPaths<string, string>(folder, z(path), 716, 747);
						}
						catch (IOException)
						{
							continue;
						}
					}
				}
				if (this.PathEquals(path, pattern))
				{
					return true;
				}
				if (this.EndsWithSeparator(pattern))
				{
					if (!(EncodeStream.GetStringLength<string>(pattern, 916, 931) > EncodeStream.GetStringLength<string>(path, 408, 431)))
					{
						if (this.PathEquals(TextCodec.Substring(path, 0, EncodeStream.GetStringLength<string>(pattern, 440, 399)), pattern))
						{
							return true;
						}
					}
					else if (!this.EndsWithSeparator(path))
					{
						if (this.PathEquals(PathAndCryptoSupport.JoinPaths<string, string>(path, "\\", 870, 833), pattern) || this.PathEquals(PathAndCryptoSupport.JoinPaths<string, string>(path, "/", 535, 560), pattern))
						{
							return true;
						}
					}
				}
				string patternName = z(pattern);
				// When z(pattern) differs from pattern, the S parts must be equal, or
				// RecurseSubfolders is on, S(path) starts with S(pattern) and the pattern has
				// wildcards. Only then is z(path) matched against z(pattern).
				if (!TextHelper2.Matches<string, string>(patternName, pattern, 403, 420))
				{
					if (this.PathEquals(this.S(pattern), this.S(path)) || (RecurseSubfolders && this.PathStartsWith(this.S(path), this.S(pattern)) && HasWildcards(pattern)))
					{
						string fileName = z(path);
						if (EncodeStream.GetStringLength<string>(fileName, 81, 102) > 0 && PathMatches(fileName, patternName))
						{
							return true;
						}
					}
				}
				else
				{
					// When z(pattern) equals pattern, a match needs wildcards here; such a pattern
					// without wildcards matches only through PathEquals above.
					if (HasWildcards(pattern) && PathMatches(z(path), pattern))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// When BaseComponent.jlv is false, both sides pass through EnumParser.TrimText before the
		/// compare; the same holds in PathStartsWith and PathMatches.
		/// </summary>
		protected internal bool PathEquals(string first, string second)
		{
			if (!BaseComponent.jlv)
			{
				first = EnumParser.TrimText<string>(first, 968, 961);
				second = EnumParser.TrimText<string>(second, 259, 266);
			}
			return first.Equals(second);
		}

		protected internal bool PathStartsWith(string path, string prefix)
		{
			if (!BaseComponent.jlv)
			{
				path = EnumParser.TrimText<string>(path, 329, 320);
				prefix = EnumParser.TrimText<string>(prefix, 304, 313);
			}
			return path.StartsWith(prefix);
		}

		protected internal bool PathMatches(string name, string pattern)
		{
			if (!BaseComponent.jlv)
			{
				name = EnumParser.TrimText<string>(name, 129, 136);
				pattern = EnumParser.TrimText<string>(pattern, 928, 937);
			}
			return WildcardMatcher2.MatchPattern(name, pattern);
		}

		/// <summary>
		/// '&lt;' counts as a wildcard along with '?' and '*', so "*.log" and "a&lt;b" both return
		/// true.
		/// </summary>
		protected internal bool HasWildcards(string path)
		{
			for (int index = 0; index < EncodeStream.GetStringLength<string>(path, 739, 724); index++)
			{
				char current = DotStuffedReader.CharAt<string>(path, index, 'H', 88);
				if (current == '?' || current == '*' || current == '<')
				{
					return true;
				}
			}
			return false;
		}

		protected internal bool IsDirectory(string path)
		{
			return new FileInfoWrapper(path).RV();
		}

		/// <summary>
		/// Checks only '/' and '\', not BaseComponent.V; an empty path returns false.
		/// </summary>
		protected internal bool EndsWithSeparator(string path)
		{
			if (EncodeStream.GetStringLength<string>(path, 505, 462) == 0)
			{
				return false;
			}
			char last = DotStuffedReader.CharAt<string>(path, EncodeStream.GetStringLength<string>(path, 960, 1015) - 1, 'Ȣ', 562);
			return last == '/' || last == '\\';
		}

		protected internal bool IsRecursivePattern(string path)
		{
			if (EncodeStream.GetStringLength<string>(path, 443, 396) < 2)
			{
				return false;
			}
			char last = DotStuffedReader.CharAt<string>(path, EncodeStream.GetStringLength<string>(path, 20, 35) - 1, 'Ŋ', 346);
			char beforeLast = DotStuffedReader.CharAt<string>(path, EncodeStream.GetStringLength<string>(path, 679, 656) - 2, 'ϣ', 1011);
			return last == '*' && (beforeLast == '/' || beforeLast == '\\');
		}

	}

	}
