/*
 * Abstract base for batch operations over Entries, whose items are cast to TarEntry throughout.
 * Each setter calls Fail with 125 while IsBusy is true. RunAll and RunFiltered go through RunCore,
 * which fills SelectedFlags and TotalSize, then calls Begin, ProcessEntries and Complete.
 * ProcessEntries calls BeforeEntry and the subclass's ProcessEntry for each kept entry. Initialize
 * takes a separate path: PrepareEntries marks each entry through NeedsUpdate. Entry selection
 * rests on NeedsExtract, which tests '|'-separated patterns with PathEquals, PathStartsWith and
 * PathMatches; these pass both strings through ToUpperText unless ZipTaskBase.L is set.
 */
using System;
using System.IO;
using System.Collections;
namespace ZipOpsc
{
	internal abstract class ZipOperationBase : ZipTaskBase
	{
		protected internal String BaseDirectory;
		protected internal ObjectList Entries;
		/// <summary>
		/// One flag per entry at the same index as in Entries. It is only replaced when it is
		/// shorter than Entries, so it can hold stale trailing slots.
		/// </summary>
		protected internal bool[] SelectedFlags;
		protected internal String Password;
		/// <summary>
		/// Bit mask built by ParseExcludedAttributes and read back by GetOptionsString: 2 = H, 4 =
		/// S, 32 = A, 1 = R. Entries whose GetStatus shares any bit with it are skipped.
		/// </summary>
		protected internal int OptionFlags;
		protected internal bool OverwriteExisting;
		protected internal static int DefaultBufferSize = 256;
		private ThreadHelpers.x stateHolder;
		internal byte[] Buffer;
		internal String TempName;
		internal int ProcessedCount;
		internal int ErrorCount;
		internal bool IsDirty;
		internal bool IsCancelled;
		internal int ChunkSize;
		internal String ProgressText;
		internal bool IsSilent;
		internal int Mode;
		protected internal abstract void ProcessEntry(int index);
		public abstract void Prepare();
		public abstract void Finish();
		protected internal abstract void Begin();
		protected internal abstract void Complete();
		
		public ZipOperationBase(System.Object owner) : base(owner)
		{
			stateHolder = new ThreadHelpers.x();
			BaseDirectory = "";
			Entries = new ObjectList();
			SelectedFlags = new bool[0];
			Password = "";
			OptionFlags = 0;
			bool initial = false;
			stateHolder.A = initial;
			ko = true;
			OverwriteExisting = true;
		}
		
		/// <summary>
		/// ResetEntries runs before base.Finish and the base path change, so every entry's offset
		/// and marker are -1 when the new archive is set. An IOException from these steps goes to
		/// RethrowAsArchiveError.
		/// </summary>
		public override void SetArchivePath(string archive)
		{
			if (base.IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			try
			{
				ResetEntries();
				base.Finish();
				base.SetArchivePath(archive);
			}
			catch (System.IO.IOException ex)
			{
				RethrowAsArchiveError(ex);
			}
		}
		
		protected internal void ResetEntries()
		{
			for (int index = 0; index < Entries.GetCount(); index++)
			{
				((TarEntry) Entries.GetAt(index)).SetOffset(-1);
				((TarEntry) Entries.GetAt(index)).SetMarker(-1);
			}
		}
		
		public void SetPassword(System.String value)
		{
			if (base.IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			Password = value;
		}
		
		private void SetOptionFlags(int value)
		{
			if (base.IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			OptionFlags = value;
		}
		
		/// <summary>
		/// A plain integer is taken as the whole mask; for example, "17" sets flags 17. If
		/// Int32.Parse throws, the text is upper-cased and each ie.r result is tested against -1. A
		/// value for which only the H and R checks succeed gives 2 | 1 = 3.
		/// </summary>
		private void ParseExcludedAttributes(String value)
		{
			try
			{
				int flags = System.Int32.Parse(value);
				SetOptionFlags(flags);
				return ;
			}
			catch (System.Exception)
			{
			}
			int parsed = 0;
			value = TripleTeaEncryptor.ToUpperText(value, 909, 979);
			if (ie.r(value, 'H', 0, '\u000E') != - 1)
			{
				parsed |= 2;
			}
			if (ie.r(value, 'S', 699, '\u02B5') != - 1)
			{
				parsed |= 4;
			}
			if (ie.r(value, 'A', 958, '\u03B0') != - 1)
			{
				parsed |= 32;
			}
			if (ie.r(value, 'R', 189, '\u00B3') != - 1)
			{
				parsed |= 1;
			}
			SetOptionFlags(parsed);
		}
		
		/// <summary>
		/// Tests the bits in the order 2, 4, 32, 1. H, S and A go through PathHelper.F, while R is
		/// added by plain concatenation, so a mask of 0 yields "".
		/// </summary>
		public String GetOptionsString()
		{
			String result = "";
			if ((OptionFlags & 2) == 2)
			{
				result = PathHelper.F(result, "H", 183, 208);
			}
			if ((OptionFlags & 4) == 4)
			{
				result = PathHelper.F(result, "S", 948, 979);
			}
			if ((OptionFlags & 32) == 32)
			{
				result = PathHelper.F(result, "A", 448, 423);
			}
			if ((OptionFlags & 1) == 1)
			{
				result = result + "R";
			}
			return result;
		}
		
		public bool GetStateFlag()
		{
			bool state = stateHolder.A;
			return state;
		}
		
		public void SetStateFlag(bool value)
		{
			stateHolder.A = value;
		}
		
		public void SetEnabled(bool value)
		{
			ko = value;
		}
		
		public void SetOverwrite(bool value)
		{
			if (base.IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			OverwriteExisting = value;
		}
		
		/// <summary>
		/// The separator test uses the raw argument, not the value returned by Y. The separator is
		/// added only when CompareStrings does not match the argument to "" and the argument ends
		/// in neither '/' nor '\\'.
		/// </summary>
		public virtual void SetBaseDirectory(String directory)
		{
			BaseDirectory = Y(directory);
			if (!EncodingGuard.CompareStrings(directory, "", 866, '\u036B') && !EndsWithSeparator(directory))
			{
				BaseDirectory = BaseDirectory + ZipTaskBase.DirectorySeparator;
			}
		}
		
		/// <summary>
		/// For each of the three names it handles, IsFlag selects reading: the current value is
		/// returned as text. Otherwise the value is applied and "" is returned. Any other name goes
		/// to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigPropertyReader property)
		{
			String result;
			if (property.MatchesName("excludedattributes"))
			{
				if (property.IsFlag())
				{
					result = PathHelper.F("", GetOptionsString(), 46, 73);
				}
				else
				{
					ParseExcludedAttributes(property.Value());
					result = "";
				}
				return result;
			}
			if (property.MatchesName("GuiAvailable"))
			{
				if (property.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair("", (System.Object) IsGuiAvailable(), 905, 983);
				}
				else
				{
					SetGuiAvailable(property.AsBool());
					result = "";
				}
				return result;
			}
			if (property.MatchesName("ExtractFilesOnly"))
			{
				if (property.IsFlag())
				{
					result = TripleTeaEncryptor.ConcatPair("", (System.Object) GetStateFlag(), 465, 399);
				}
				else
				{
					SetStateFlag(property.AsBool());
					result = "";
				}
				return result;
			}
			return base.ApplyConfigProperty(property);
		}
		
		/// <summary>
		/// FileExists reports FileEntry.IsDirectory. When that is true, this throws 112 unless
		/// entryName is "/", optionally sets the modified time when kg is set, and returns true
		/// without writing. Every other case goes to N. The final false is reached only if
		/// RethrowAsArchiveError returns.
		/// </summary>
		protected internal bool WriteEntry(String fileName, System.String entryName, ReadStream source, long modified, int flags)
		{
			if (!EncodingGuard.CompareStrings(fileName, "", 412, '\u0195') && kf)
			{
				fileName = PathHelper.F(BaseDirectory, fileName, 101, 2);
				base.F(fileName);
				if (FileExists(fileName))
				{
					if (!EncodingGuard.CompareStrings(entryName, "/", 385, '\u018B'))
					{
						throw new ZipException(112, EncodingGuard.ConcatStrings("Can't write file ", fileName, ": a directory of that name already exists.", 329, 282));
					}
					if (kg)
					{
						new FileEntry(fileName).TrySetModifiedTime(modified);
					}
					return true;
				}
			}
			try
			{
				return this.N(fileName, entryName, source, modified, flags);
			}
			catch (System.IO.IOException ex)
			{
				RethrowAsArchiveError(ex);
			}
			return false;
		}
		
		/// <summary>
		/// True means the entry is excluded, because PrepareEntries stores the negation. The checks
		/// run in order. An empty source path is always kept. Status bits found in OptionFlags
		/// exclude the entry. A source whose full name equals the archive's full name is excluded.
		/// Last, Password is passed to NeedsExtract as the '|'-separated pattern list, with resolve
		/// set to true.
		/// </summary>
		protected internal bool NeedsUpdate(int index)
		{
			if (EncodingGuard.CompareStrings(((TarEntry) Entries.GetAt(index)).GetSourcePath(), "", 576, '\u0249'))
			{
				return false;
			}
			if ((OptionFlags & ((TarEntry) Entries.GetAt(index)).GetStatus()) != 0)
			{
				return true;
			}
			if (!EncodingGuard.CompareStrings(base.ArchivePath, "", 998, '\u03EF'))
			{
				String entryPath = new FileEntry(((TarEntry) Entries.GetAt(index)).GetSourcePath()).GetFullName();
				if (EncodingGuard.CompareStrings(entryPath, new FileEntry(base.ArchivePath).GetFullName(), 248, '\u00F1'))
				{
					return true;
				}
			}
			return NeedsExtract(((TarEntry) Entries.GetAt(index)).GetSourcePath(), Password, true);
		}
		
		/// <summary>
		/// An entry with a stream never opens a file. It throws 124 when Bzip2Decoder.l reports
		/// zero for the entry's value, and returns false otherwise. A path that CompareStrings
		/// matches to "" returns true, and a directory returns false. If opening the file throws an
		/// IOException, U reports 111 with the index and path, and the method returns true.
		/// </summary>
		protected internal bool CanOpenEntry(String path, int index)
		{
			if (((TarEntry) Entries.GetAt(index)).ResolveStream() != null)
			{
				if (Bzip2Decoder.l(((TarEntry) Entries.GetAt(index)).GetValue(), 634, 553) == 0)
				{
					throw new ZipException(124, "Must specify a compressed name when using the InputStream functionality.");
				}
				return false;
			}
			if (EncodingGuard.CompareStrings(path, "", 262, '\u010F'))
			{
				return true;
			}
			if (new FileEntry(path).IsDirectory())
			{
				return false;
			}
			try
			{
				ReadStream stream = new FileStreamOpener(path);
				((FileStreamOpener) stream).r();
			}
			catch (System.IO.IOException)
			{
				U("Could not open file for read.", 111, index, path);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Resets BytesWritten and TotalSize, then fills an empty entry value from WW of its source
		/// path. Only selected entries add to TotalSize: a stream entry adds its stream length, any
		/// other adds GetSize. This method always returns true.
		/// </summary>
		protected internal bool PrepareEntries()
		{
			if (base.IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			base.Finish();
			BytesWritten = 0;
			TotalSize = 0;
			if (SelectedFlags.Length < Entries.GetCount())
			{
				SelectedFlags = new bool[Entries.GetCount()];
			}
			for (int index = 0; index < Entries.GetCount(); index++)
			{
				if (EncodingGuard.CompareStrings(((TarEntry) Entries.GetAt(index)).GetValue(), "", 935, '\u03AE'))
				{
					((TarEntry) Entries.GetAt(index)).SetValue(WW(((TarEntry) Entries.GetAt(index)).GetSourcePath()));
				}
				bool excluded = NeedsUpdate(index);
				SelectedFlags[index] = !excluded;
				if (!excluded)
				{
					if (((TarEntry) Entries.GetAt(index)).ResolveStream() != null)
					{
						TotalSize += AesEncryptStream.GetStreamLength<Stream>(((TarEntry) Entries.GetAt(index)).ResolveStream().N, 'N', 9);
					}
					else
					{
						TotalSize += ((TarEntry) Entries.GetAt(index)).GetSize();
					}
				}
			}
			return true;
		}
		
		/// <summary>
		/// base.Finish runs before base.Initialize. If base.Initialize fails, the method returns
		/// false and no entry selection takes place.
		/// </summary>
		protected internal override bool Initialize()
		{
			if (base.IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			base.Finish();
			if (!base.Initialize())
			{
				return false;
			}
			return PrepareEntries();
		}
		
		/// <summary>
		/// jy is 3 while the loop runs and 1 afterwards; it drops to 1 only while U reports a
		/// failure. The loop also ends early once kb becomes true. A ZipException from one entry is
		/// reported and the loop goes on, and N(index) still runs for that entry. Other exceptions
		/// leave the loop.
		/// </summary>
		private void ProcessEntries(bool filtered)
		{
			jy = 3;
			for (int index = 0; index < Entries.GetCount() && !kb; index++)
			{
				// A one-element array, so its value can be read after g(index, skip) returns.
				bool[] skip = new bool[]{filtered && !SelectedFlags[index]};
				g(index, skip);
				if (skip[0])
				{
					continue;
				}
				if ((((TarEntry) Entries.GetAt(index)).GetStatus() & OptionFlags) != 0)
				{
					continue;
				}
				BeforeEntry(index);
				try
				{
					if (GetStateFlag())
					{
						((TarEntry) Entries.GetAt(index)).SetSourcePath(WW(((TarEntry) Entries.GetAt(index)).GetSourcePath()));
					}
					ProcessEntry(index);
				}
				catch (ZipException ex)
				{
					jy = 1;
					U(ex.FormattedMessage(), ex.ErrorCode(), index, ((TarEntry) Entries.GetAt(index)).GetSourcePath());
					jy = 3;
				}
				this.N(index);
			}
			jy = 1;
		}
		
		protected internal virtual void BeforeEntry(int index)
		{
			return ;
		}
		
		/// <summary>
		/// The Finish call at 461 is this class's abstract Finish, while the catch block calls
		/// base.Finish. In filtered mode an entry is selected when its value matches filter and
		/// does not match the Password patterns. Only selected sizes count toward TotalSize. Any
		/// exception first passes Entries to ClearList, then calls base.Finish, then rethrows as an
		/// archive error.
		/// </summary>
		private void RunCore(bool filtered, String filter)
		{
			int index;
			if (base.IsBusy())
			{
				Fail(125, "Component is busy.");
			}
			try
			{
				kb = false;
				if (jy != 1)
				{
					Finish();
				}
				Begin();
				BytesWritten = 0;
				TotalSize = 0;
				if (filtered)
				{
					if (SelectedFlags.Length < Entries.GetCount())
					{
						SelectedFlags = new bool[Entries.GetCount()];
					}
					for (index = 0; index < Entries.GetCount(); index++)
					{
						SelectedFlags[index] = NeedsExtract(((TarEntry) Entries.GetAt(index)).GetValue(), filter, false) && !NeedsExtract(((TarEntry) Entries.GetAt(index)).GetValue(), Password, false);
						if (SelectedFlags[index])
						{
							TotalSize = TotalSize + ((TarEntry) Entries.GetAt(index)).GetSize();
						}
					}
				}
				else
				{
					for (index = 0; index < Entries.GetCount(); index++)
					{
						TotalSize = TotalSize + ((TarEntry) Entries.GetAt(index)).GetSize();
					}
				}
				ProcessEntries(filtered);
				Complete();
			}
			catch (System.Exception ex)
			{
				AesEncryptStream.ClearList<ArrayList>(Entries, '\u00F5', 178);
				base.Finish();
				RethrowAsArchiveError(ex);
			}
		}
		
		public virtual void RunAll()
		{
			RunCore(false, "");
		}
		
		public virtual void RunFiltered(String filter)
		{
			RunCore(true, filter);
		}
		
		protected internal virtual void ClearEntries()
		{
			ArchiveWrapper.AddToList<object, ArrayList>(Entries, new TarEntry(), '\u016D', '\u017F');
		}
		
		/// <summary>
		/// Execute and ClearList run before the setters. The setters fail with 125 while the
		/// component is busy, so they need it idle.
		/// </summary>
		public virtual void ResetState()
		{
			Execute("");
			AesEncryptStream.ClearList<ArrayList>(Entries, '%', 98);
			SetOptionFlags(0);
			S(false);
			v(false);
			SetPassword("");
			SetBaseDirectory("");
			SetEnabled(true);
			SetOverwrite(true);
			base.H("");
			kb = false;
		}
		
		public override void Restart(bool value)
		{
			ResetState();
			base.Restart(value);
		}
		
		/// <summary>
		/// Each token passes through ArchiveSource.f and is skipped when Bzip2Decoder.l reports
		/// zero for it. When resolve is true, any non-empty WX part of the pattern, and then of the
		/// path, is made absolute with GetFullName and a separator. An IOException here skips the
		/// token. A token then matches in one of three ways: by PathEquals; by a trailing-separator
		/// prefix; or by a check on WW and WX.
		/// </summary>
		protected internal bool NeedsExtract(String path, String patterns, bool resolve)
		{
			StringTokenizer tokenizer = new StringTokenizer(patterns, "|");
			while (tokenizer.HasMoreTokens())
			{
				String pattern = ArchiveSource.f(tokenizer.NextToken(), 1009, 1020);
				if (Bzip2Decoder.l(pattern, 701, 750) == 0)
				{
					continue;
				}
				if (resolve)
				{
					if (!EncodingGuard.CompareStrings(WX(pattern), "", 619, '\u0262'))
					{
						try
						{
							String directory = new FileEntry(WX(pattern)).GetFullName();
							if (!EndsWithSeparator(directory))
							{
								directory = TripleTeaEncryptor.ConcatPair(directory, (System.Object) ZipTaskBase.DirectorySeparator, 495, 433);
							}
							pattern = PathHelper.F(directory, WW(pattern), 753, 662);
						}
						catch (System.IO.IOException)
						{
							continue;
						}
					}
					if (!EncodingGuard.CompareStrings(WX(path), "", 836, '\u034D'))
					{
						try
						{
							String directory = new FileEntry(WX(path)).GetFullName();
							if (!EndsWithSeparator(directory))
							{
								directory = TripleTeaEncryptor.ConcatPair(directory, (System.Object) ZipTaskBase.DirectorySeparator, 733, 643);
							}
							path = PathHelper.F(directory, WW(path), 461, 426);
						}
						catch (System.IO.IOException)
						{
							continue;
						}
					}
				}
				if (PathEquals(path, pattern))
				{
					return true;
				}
				// With pattern "docs/", the path "docs/a.txt" matches by its prefix. A path no
				// longer than the pattern matches when adding "\\" or "/" to it gives the pattern,
				// as "docs" does.
				if (EndsWithSeparator(pattern))
				{
					if (Bzip2Decoder.l(pattern, 805, 886) <= Bzip2Decoder.l(path, 35, 112))
					{
						if (PathEquals(PemEncoding.SubstringRange(path, 0, Bzip2Decoder.l(pattern, 436, 487)), pattern))
						{
							return true;
						}
					}
					else
					{
						if (!EndsWithSeparator(path))
						{
							if (PathEquals(PathHelper.F(path, "\\", 617, 526), pattern) || PathEquals(PathHelper.F(path, "/", 326, 289), pattern))
							{
								return true;
							}
						}
					}
				}
				String patternName = WW(pattern);
				// When WW(pattern) differs from pattern, the WX parts must be equal. Otherwise,
				// with OverwriteExisting set and a wildcard in the pattern, a prefix match on the
				// WX parts is enough; in both cases WW of the path must then match by PathMatches.
				if (!EncodingGuard.CompareStrings(patternName, pattern, 423, '\u01AE'))
				{
					if (PathEquals(WX(pattern), WX(path)) || (OverwriteExisting && PathStartsWith(WX(path), WX(pattern)) && IsValidFileName(pattern)))
					{
						String fileName = WW(path);
						if ((Bzip2Decoder.l(fileName, 918, 965) > 0) && PathMatches(fileName, patternName))
						{
							return true;
						}
					}
				}
				else
				{
					if (IsValidFileName(pattern))
					{
						if (PathMatches(WW(path), pattern))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Both DirectorySeparator and '/' become '/' before comparing. Where the separator is '\\'
		/// and L is false, "a\\B" equals "A/b".
		/// </summary>
		protected internal bool PathEquals(String first, String second)
		{
			first = EncodingGuard.ReplaceText(first, ZipTaskBase.DirectorySeparator, '/', '\u01BA', 426);
			second = EncodingGuard.ReplaceText(second, ZipTaskBase.DirectorySeparator, '/', '<', 44);
			if (!ZipTaskBase.L)
			{
				first = TripleTeaEncryptor.ToUpperText(first, 696, 742);
				second = TripleTeaEncryptor.ToUpperText(second, 896, 990);
			}
			return first.Equals(second);
		}
		
		/// <summary>
		/// Unlike PathEquals, this does not normalise separators. string.StartsWith with one string
		/// argument compares using the current culture.
		/// </summary>
		protected internal bool PathStartsWith(String path, String prefix)
		{
			if (!ZipTaskBase.L)
			{
				path = TripleTeaEncryptor.ToUpperText(path, 623, 561);
				prefix = TripleTeaEncryptor.ToUpperText(prefix, 33, 127);
			}
			return path.StartsWith(prefix);
		}
		
		protected internal bool PathMatches(String path, String pattern)
		{
			if (!ZipTaskBase.L)
			{
				path = TripleTeaEncryptor.ToUpperText(path, 523, 597);
				pattern = TripleTeaEncryptor.ToUpperText(pattern, 935, 1017);
			}
			return WildcardMatcher.Matches(path, pattern);
		}
		
		/// <summary>
		/// Despite the name, this returns true only when the name contains '?', '*' or '&lt;', the
		/// characters WildcardMatcher treats as wildcards.
		/// </summary>
		protected internal bool IsValidFileName(String name)
		{
			for (int index = 0; index < Bzip2Decoder.l(name, 165, 246); index++)
			{
				char ch = XteaEncryptor.GetCharAt(name, index, 263, 333);
				if (ch == '?' || ch == '*' || ch == '<')
				{
					return true;
				}
			}
			return false;
		}
		
		protected internal bool FileExists(String path)
		{
			return new FileEntry(path).IsDirectory();
		}
		
		/// <summary>
		/// Accepts both '/' and '\\' whatever DirectorySeparator is. It returns false when
		/// Bzip2Decoder.l reports zero for the path.
		/// </summary>
		protected internal bool EndsWithSeparator(String path)
		{
			if (Bzip2Decoder.l(path, 354, 305) == 0)
			{
				return false;
			}
			char last = XteaEncryptor.GetCharAt(path, Bzip2Decoder.l(path, 944, 995) - 1, 197, 143);
			return (last == '/') || (last == '\\');
		}
		
		protected internal override bool IsSupported()
		{
			return true;
		}
	}
}
