/*
 * Adds a batch layer on top of ArchiveComponentBase. It keeps a list of FileEntry3 entries and
 * decides, entry by entry, whether each one takes part in a run. TryBeginProcessing fills
 * skipFlags from the source path, the attribute mask, the archive path and Filter. ExtractEntries
 * instead fills it from a caller pattern, then ProcessEntries walks the list, consults the
 * listener and calls the subclass's WriteEntry for each entry left. Target paths are joined to
 * BaseDirectory and checked to stay inside it before the base ProcessEntry copies data. Several
 * members hide base members of the same name but a different return type, so base. and this. calls
 * here reach different code.
 */
using System;

namespace App.Metadata
{
	internal abstract class ArchiveBatchBase : ArchiveComponentBase
	{
		/// <summary>
		/// Prefix joined to every target path in ProcessEntry; SetBaseDirectory keeps it either
		/// empty or ending in a separator.
		/// </summary>
		protected internal string BaseDirectory = "";

		protected internal EntryList entries = new EntryList();

		/// <summary>
		/// Per-entry selection, indexed like entries: true means ProcessEntries takes the entry
		/// when it runs selectively. The array only grows, so slots past entries.cc() may hold
		/// values from an earlier run.
		/// </summary>
		protected internal bool[] skipFlags = new bool[0];

		protected internal string Filter = "";

		/// <summary>
		/// Mask using the bits of ComputeAttributeFlags (1 R, 2 H, 4 S, 32 A); an entry whose cS()
		/// shares any bit with it is left out.
		/// </summary>
		protected internal int attributeFilter = 0;

		/// <summary>
		/// Returned by GetGuiAvailable and the ExtractFilesOnly setting; when true, ProcessEntries
		/// sets each entry's cH() to the file-name part of its source path.
		/// </summary>
		private bool extractFilesOnly = false;

		protected internal static int InitialListSize = 256;

		protected internal bool recurseSubdirectories;

		protected internal abstract void WriteEntry(int q);

		public abstract void RunCompression();

		public abstract void RunExtraction();

		protected internal abstract void FinishEntries();

		protected internal abstract void CompleteBatch();

		public ArchiveBatchBase(object q)
			: base(q)
		{
			promptOnOverwrite = true;
			recurseSubdirectories = true;
		}

		/// <summary>
		/// Besides the busy check, this sets every entry's two long fields to -1 and closes any
		/// open archive (base.GetGuiAvailable resets state to 0) before storing the path; an
		/// IOException is rethrown as ArchiveException.
		/// </summary>
		public override void SetArchivePath(string q)
		{
			if (base.IsProcessing())
			{
				ThrowError(125, "Component is busy.");
			}
			try
			{
				this.IsProcessing();
				base.GetGuiAvailable();
				base.SetArchivePath(q);
			}
			catch (System.IO.IOException qq)
			{
				this.HandleException(qq);
			}
		}

		/// <summary>
		/// Hides the bool base IsProcessing with a void method that calls ck(-1) and cL(-1) on
		/// every entry, so busy checks in this class go through base.IsProcessing().
		/// </summary>
		protected internal void IsProcessing()
		{
			int q = 0;
			while (q < entries.cc())
			{
				((FileEntry3)entries.NZ(q)).ck(-1L);
				((FileEntry3)entries.NZ(q)).cL(-1L);
				q++;
			}
		}

		public void SetFilter(string q)
		{
			if (base.IsProcessing())
			{
				ThrowError(125, "Component is busy.");
			}
			Filter = q;
		}

		private void SetAttributeFilter(int q)
		{
			if (base.IsProcessing())
			{
				ThrowError(125, "Component is busy.");
			}
			attributeFilter = q;
		}

		/// <summary>
		/// AttributeParser.cN is tried first; if it throws, the text is read as letters in any
		/// case, e.g. "hr" gives 2|1 = 3. Other letters are ignored, so "xyz" clears the mask.
		/// </summary>
		private void ParseExcludedAttributes(string q)
		{
			try
			{
				int num = AttributeParser.cN(q);
				this.SetAttributeFilter(num);
			}
			catch (Exception)
			{
				int num = 0;
				q = q.ToUpper();
				if (q.IndexOf('H') != -1)
				{
					num |= 2;
				}
				if (q.IndexOf('S') != -1)
				{
					num |= 4;
				}
				if (q.IndexOf('A') != -1)
				{
					num |= 32;
				}
				if (q.IndexOf('R') != -1)
				{
					num |= 1;
				}
				this.SetAttributeFilter(num);
			}
		}

		/// <summary>
		/// Inverse of the letter form, always in H, S, A, R order: mask 35 (32+2+1) yields "HAR".
		/// Bits other than these four are dropped.
		/// </summary>
		public string GetAttributeString()
		{
			string text = "";
			if ((attributeFilter & 2) == 2)
			{
				text += "H";
			}
			if ((attributeFilter & 4) == 4)
			{
				text += "S";
			}
			if ((attributeFilter & 32) == 32)
			{
				text += "A";
			}
			if ((attributeFilter & 1) == 1)
			{
				text += "R";
			}
			return text;
		}

		/// <summary>
		/// Hides the void base GetGuiAvailable; this one only returns extractFilesOnly and closes
		/// nothing.
		/// </summary>
		public bool GetGuiAvailable()
		{
			bool result = extractFilesOnly;
			return result;
		}

		public void SetStreaming(bool q)
		{
			extractFilesOnly = q;
		}

		public void SetPromptOnOverwrite(bool q)
		{
			promptOnOverwrite = q;
		}

		public void SetRecurseSubdirectories(bool q)
		{
			if (base.IsProcessing())
			{
				ThrowError(125, "Component is busy.");
			}
			recurseSubdirectories = q;
		}

		/// <summary>
		/// Hides the base IsStreaming and returns recurseSubdirectories, not streamingEnabled.
		/// </summary>
		public bool IsStreaming()
		{
			return recurseSubdirectories;
		}

		/// <summary>
		/// With '\' as separator, "out/dir" becomes "out\dir\". An empty argument leaves
		/// BaseDirectory empty, so target paths stay relative to the current directory.
		/// </summary>
		public virtual void SetBaseDirectory(string q)
		{
			this.BaseDirectory = this.ToArchivePath(q);
			if (q != "" && !this.LastSeparatorIndex(q))
			{
				this.BaseDirectory = this.BaseDirectory + ArchiveComponentBase.DirectorySeparator;
			}
		}

		/// <summary>
		/// For each key handled here, when cN() holds the current value is returned as text;
		/// otherwise a value is read from the reader and applied, and an empty string is returned.
		/// Other keys go to the base.
		/// </summary>
		protected internal override string ReadSetting(OptionReader q)
		{
			string result;
			if (q.NS("excludedattributes"))
			{
				if (q.cN())
				{
					return GetAttributeString() ?? "";
				}
				this.ParseExcludedAttributes(q.cJ());
				result = "";
			}
			else if (q.NS("GuiAvailable"))
			{
				if (q.cN())
				{
					// The cast makes the call resolve to the ExecutionSettings member instead of
					// the hiding GetGuiAvailable methods declared in this hierarchy.
					return ((ExecutionSettings)this).GetGuiAvailable().ToString();
				}
				this.SetGuiAvailable(q.ck());
				result = "";
			}
			else if (q.NS("ExtractFilesOnly"))
			{
				if (q.cN())
				{
					return this.GetGuiAvailable().ToString();
				}
				this.SetStreaming(q.ck());
				result = "";
			}
			else
			{
				result = base.ReadSetting(q);
			}
			return result;
		}

		/// <summary>
		/// Only a non-empty target with writeToFile set is prefixed and checked; any other call
		/// goes straight to the base copy. False means the entry was skipped.
		/// </summary>
		protected internal bool ProcessEntry(string q, string u, ArchiveStream N, long c, int o)
		{
			bool result;
			if (!q.Equals("") && this.writeToFile)
			{
				q = this.BaseDirectory + q;
				// Stops a name such as "..\x" from reaching outside BaseDirectory. ReportError
				// throws unless the listener asks to ignore the error, in which case the entry is
				// skipped.
				if (!this.IsWithinBaseDirectory(q))
				{
					this.ReportError("Can't write file " + q + ": path lies outside the base directory.", 112, o, q);
					return false;
				}
				this.EnsureParentDirectory(q);
				// this.GetFileName is the bool overload testing PathInfo.cL(). When it holds, only
				// an entry name ending in '/' is accepted, and that case sets the time and reports
				// success without copying.
				if (this.GetFileName(q))
				{
					if (!u.EndsWith("/"))
					{
						throw new ArchiveException(112, "Can't write file " + q + ": a directory of that name already exists.");
					}
					if (preserveModifiedTime)
					{
						new PathInfo(q).NG(c);
					}
					return true;
				}
			}
			try
			{
				result = base.ProcessEntry(q, u, N, c, o);
			}
			catch (System.IO.IOException ex)
			{
				// HandleException always throws, wrapping the IOException in ArchiveException.
				this.HandleException(ex);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// The root always gets a trailing separator, so a base of "out" does not accept "out2\f".
		/// An empty base means the current directory. The comparison is case-sensitive on '/'
		/// systems and ignores case elsewhere. Any exception, such as one from an invalid path,
		/// counts as outside.
		/// </summary>
		private bool IsWithinBaseDirectory(string q)
		{
			try
			{
				string root = System.IO.Path.GetFullPath(this.BaseDirectory.Length == 0 ? "." : this.BaseDirectory);
				if (!this.LastSeparatorIndex(root))
				{
					root = root + System.IO.Path.DirectorySeparatorChar;
				}
				string full = System.IO.Path.GetFullPath(q);
				return full.StartsWith(root, ArchiveComponentBase.IsSlashSeparator ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true when entry q must be left out. An empty source path cr() is never left out.
		/// An entry is always left out when its cS() shares a bit with attributeFilter, or when its
		/// source equals archivePath after PathInfo.cW(), which keeps the archive from being added
		/// to itself. Otherwise the result is whether Filter matches the source with normalised
		/// directories.
		/// </summary>
		protected internal bool NotifySetCompressionLevel(int q)
		{
			bool result;
			if (((FileEntry3)entries.NZ(q)).cr().Equals(""))
			{
				result = false;
			}
			else if ((attributeFilter & ((FileEntry3)entries.NZ(q)).cS()) != 0)
			{
				result = true;
			}
			else
			{
				if (!archivePath.Equals(""))
				{
					string text = new PathInfo(((FileEntry3)entries.NZ(q)).cr()).cW();
					string text2 = new PathInfo(archivePath).cW();
					if (text.Equals(text2))
					{
						return true;
					}
				}
				result = this.IsExcluded(((FileEntry3)entries.NZ(q)).cr(), Filter, true);
			}
			return result;
		}

		/// <summary>
		/// Returns true when there is nothing to read: an empty path, or a file that fails to open
		/// after the listener chose to ignore error 111. An entry with a stream (ou()) must have a
		/// compressed name cI() and returns false. A path where PathInfo.cL() holds also returns
		/// false, without being opened.
		/// </summary>
		protected internal bool ValidateInputEntry(string q, int u)
		{
			bool result;
			if (((FileEntry3)entries.NZ(u)).ou() != null)
			{
				if (((FileEntry3)entries.NZ(u)).cI().Length == 0)
				{
					throw new ArchiveException(124, "Must specify a compressed name when using the InputStream functionality.");
				}
				result = false;
			}
			else if (q.Equals(""))
			{
				result = true;
			}
			else if (new PathInfo(q).cL())
			{
				result = false;
			}
			else
			{
				try
				{
					FileReader fileReader = new FileReader(q);
					fileReader.NZ();
				}
				catch (System.IO.IOException)
				{
					this.ReportError("Could not open file for read.", 111, u, q);
					return true;
				}
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Closes any open archive, then lets the base prepare the output before the entries are
		/// scanned. Each entry lacking cI() takes the file-name part of cr(). Included entries add
		/// their size to totalBytes, from the stream's Nb() or from cG(); e.g. sizes 100, 200 and
		/// 300 with the middle one excluded give 400.
		/// </summary>
		protected internal override bool TryBeginProcessing()
		{
			if (base.IsProcessing())
			{
				ThrowError(125, "Component is busy.");
			}
			base.GetGuiAvailable();
			totalBytes = 0L;
			if (skipFlags.Length < entries.cc())
			{
				skipFlags = new bool[entries.cc()];
			}
			bool result;
			if (!base.TryBeginProcessing())
			{
				result = false;
			}
			else
			{
				for (int i = 0; i < entries.cc(); i++)
				{
					if (((FileEntry3)entries.NZ(i)).cI().Equals(""))
					{
						((FileEntry3)entries.NZ(i)).cJ(base.GetFileName(((FileEntry3)entries.NZ(i)).cr()));
					}
					bool flag = this.NotifySetCompressionLevel(i);
					skipFlags[i] = !flag;
					if (!flag)
					{
						if (((FileEntry3)entries.NZ(i)).ou() != null)
						{
							totalBytes += ((FileEntry3)entries.NZ(i)).ou().Nb();
						}
						else
						{
							totalBytes += ((FileEntry3)entries.NZ(i)).cG();
						}
					}
				}
				result = true;
			}
			return result;
		}

		/// <summary>
		/// With q false every entry is offered; with q true only entries whose skipFlags is true.
		/// The listener receives that choice in a one-element array (true meaning skip) and may
		/// flip it before it is honoured.
		/// </summary>
		private void ProcessEntries(bool q)
		{
			// State 3 makes IsProcessing report busy, so setters guarded by it throw until the
			// loop ends.
			state = 3;
			for (int i = 0; i < entries.cc(); i++)
			{
				if (aborted)
				{
					break;
				}
				bool[] array = new bool[1]
				{
					q && !skipFlags[i]
				};
				this.NotifyEntryResult(i, array);
				if (array[0])
				{
					continue;
				}
				// The attribute mask applies even when the listener kept the entry.
				if ((((FileEntry3)entries.NZ(i)).cS() & attributeFilter) != 0)
				{
					continue;
				}
				this.OnEntryStart(i);
				try
				{
					if (this.GetGuiAvailable())
					{
						((FileEntry3)entries.NZ(i)).cH(base.GetFileName(((FileEntry3)entries.NZ(i)).cr()));
					}
					this.WriteEntry(i);
				}
				catch (ArchiveException ex)
				{
					// State drops to 1 while the error is reported, so IsProcessing reads not busy
					// during the listener callback. ReportError throws unless the error is
					// ignored, which ends the run.
					state = 1;
					this.ReportError(ex.cN(), ex.cu(), i, ((FileEntry3)entries.NZ(i)).cr());
					state = 3;
				}
				// The listener is told the entry is done even after an ignored error.
				base.NotifySetCompressionLevel(i);
			}
			state = 1;
		}

		protected internal virtual void OnEntryStart(int q)
		{
		}

		/// <summary>
		/// RunExtraction runs first unless state is already 1. Any exception clears the entry list,
		/// closes the archive and is rethrown as ArchiveException.
		/// </summary>
		private void ExtractEntries(bool q, string u)
		{
			if (base.IsProcessing())
			{
				ThrowError(125, "Component is busy.");
			}
			try
			{
				aborted = false;
				if (state != 1)
				{
					this.RunExtraction();
				}
				this.FinishEntries();
				processedBytes = 0L;
				totalBytes = 0L;
				if (q)
				{
					if (skipFlags.Length < entries.cc())
					{
						skipFlags = new bool[entries.cc()];
					}
					for (int i = 0; i < entries.cc(); i++)
					{
						// An entry is selected when pattern u matches it and Filter does not, both
						// compared against the stored names cI() without directory normalisation.
						// E.g. u "docs/" selects "docs/a.txt" unless Filter also matches it.
						skipFlags[i] = (this.IsExcluded(((FileEntry3)entries.NZ(i)).cI(), u, false) && !this.IsExcluded(((FileEntry3)entries.NZ(i)).cI(), this.Filter, false));
						if (skipFlags[i])
						{
							totalBytes += ((FileEntry3)entries.NZ(i)).cG();
						}
					}
				}
				else
				{
					for (int i = 0; i < entries.cc(); i++)
					{
						totalBytes += ((FileEntry3)entries.NZ(i)).cG();
					}
				}
				this.ProcessEntries(q);
				this.CompleteBatch();
			}
			catch (Exception ex)
			{
				entries.Clear();
				base.GetGuiAvailable();
				this.HandleException(ex);
			}
		}

		public virtual void GetArchivePath()
		{
			// Runs over every entry.
			this.ExtractEntries(false, "");
		}

		public virtual void ToNativePath(string q)
		{
			// Runs only the entries matched by pattern q.
			this.ExtractEntries(true, q);
		}

		protected internal virtual void AddEntry()
		{
			entries.Add(new FileEntry3());
		}

		public virtual void ResetArchive()
		{
			// SetArchivePath comes first, so a busy component throws before anything is reset; it
			// also closes the archive. base.SetStreaming resets streamingEnabled, not
			// extractFilesOnly.
			this.SetArchivePath("");
			entries.Clear();
			this.SetAttributeFilter(0);
			this.SetIgnoreErrors(false);
			base.SetStreaming(false);
			this.SetFilter("");
			this.SetBaseDirectory("");
			this.SetPromptOnOverwrite(true);
			this.SetRecurseSubdirectories(true);
			this.SetEncodingName("");
			aborted = false;
		}

		public override void UpdateInterrupt(bool q)
		{
			this.ResetArchive();
			base.UpdateInterrupt(q);
		}

		/// <summary>
		/// Returns true when any '|'-separated pattern in u matches q. With N set, the directory
		/// parts of both are rewritten through PathInfo.cW() plus a separator, and a pattern whose
		/// rewrite raises IOException is skipped. Tests run in this order: equality, directory
		/// prefix for patterns ending in a separator, wildcard on the file name for patterns
		/// without a directory, then a directory-plus-wildcard match.
		/// </summary>
		protected internal bool IsExcluded(string q, string u, bool N)
		{
			PathTokenizer tokenizer = new PathTokenizer(u, "|");
			while (tokenizer.ck())
			{
				string pattern = tokenizer.ca().Trim();
				if (pattern.Length == 0)
				{
					continue;
				}
				if (N)
				{
					if (!base.GetDirectory(pattern).Equals(""))
					{
						try
						{
							string text = new PathInfo(base.GetDirectory(pattern)).cW();
							if (!this.LastSeparatorIndex(text))
							{
								text = text + ArchiveComponentBase.DirectorySeparator;
							}
							pattern = text + base.GetFileName(pattern);
						}
						catch (System.IO.IOException)
						{
							continue;
						}
					}
					if (!base.GetDirectory(q).Equals(""))
					{
						try
						{
							string text2 = new PathInfo(base.GetDirectory(q)).cW();
							if (!this.LastSeparatorIndex(text2))
							{
								text2 = text2 + ArchiveComponentBase.DirectorySeparator;
							}
							q = text2 + base.GetFileName(q);
						}
						catch (System.IO.IOException)
						{
							continue;
						}
					}
				}
				if (this.PathEquals(q, pattern))
				{
					return true;
				}
				// Pattern "docs/" matches "docs/a.txt" through its first five characters, and
				// matches "docs" itself once a separator is appended.
				if (this.LastSeparatorIndex(pattern))
				{
					if (pattern.Length <= q.Length)
					{
						if (this.PathEquals(PathUtility.I(q, 0, pattern.Length), pattern))
						{
							return true;
						}
					}
					else if (!this.LastSeparatorIndex(q) && (this.PathEquals(q + "\\", pattern) || this.PathEquals(q + "/", pattern)))
					{
						return true;
					}
				}
				string text3 = base.GetFileName(pattern);
				if (text3.Equals(pattern))
				{
					// A directory-less pattern without '?', '*' or '<' could only match through
					// the equality test above. With one of them, it is tested against the file
					// name of q in any directory.
					if (!this.GetDirectory(pattern) || !this.PathMatchesWildcard(base.GetFileName(q), pattern))
					{
						continue;
					}
					return true;
				}
				// The directories must be equal, or, when recursing and the pattern has a
				// wildcard, q's directory must start with the pattern's. The file name of q must
				// then be non-empty and match the pattern's file-name part.
				if (this.PathEquals(base.GetDirectory(pattern), base.GetDirectory(q)) || !(!recurseSubdirectories || !this.PathStartsWith(base.GetDirectory(q), base.GetDirectory(pattern)) || !this.GetDirectory(pattern)))
				{
					string text4 = base.GetFileName(q);
					if (text4.Length <= 0 || !this.PathMatchesWildcard(text4, text3))
					{
						continue;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Both separators become '/', and on systems whose separator is not '/' case is ignored.
		/// </summary>
		protected internal bool PathEquals(string q, string u)
		{
			q = q.Replace(ArchiveComponentBase.DirectorySeparator, '/');
			u = u.Replace(ArchiveComponentBase.DirectorySeparator, '/');
			bool result;
			if (!ArchiveComponentBase.IsSlashSeparator)
			{
				q = q.ToUpper();
				u = u.ToUpper();
			}
			result = q.Equals(u);
			return result;
		}

		/// <summary>
		/// Only case is folded; separators are compared as written.
		/// </summary>
		protected internal bool PathStartsWith(string q, string u)
		{
			if (!ArchiveComponentBase.IsSlashSeparator)
			{
				q = q.ToUpper();
				u = u.ToUpper();
			}
			return q.StartsWith(u);
		}

		protected internal bool PathMatchesWildcard(string q, string u)
		{
			if (!ArchiveComponentBase.IsSlashSeparator)
			{
				q = q.ToUpper();
				u = u.ToUpper();
			}
			return WildcardMatcher.K(q, u);
		}

		/// <summary>
		/// Hides the string-returning base GetDirectory. In this class this.GetDirectory tests for
		/// the wildcard characters '?', '*' and '&lt;', while base.GetDirectory yields the
		/// directory part.
		/// </summary>
		protected internal bool GetDirectory(string q)
		{
			for (int i = 0; i < q.Length; i++)
			{
				char c = q[i];
				if (c == '?' || c == '*' || c == '<')
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Hides the base string overload and returns PathInfo.cL() for the path.
		/// </summary>
		protected internal bool GetFileName(string q)
		{
			return new PathInfo(q).cL();
		}

		/// <summary>
		/// True for a path ending in '/' or '\'. Hides the base overload that returns the separator
		/// index.
		/// </summary>
		protected internal bool LastSeparatorIndex(string q)
		{
			return q.Length != 0 && ((q[q.Length - 1] == '/') || (q[q.Length - 1] == '\\'));
		}

		/// <summary>
		/// Makes the base copy loop add each chunk to processedBytes instead of reading the count
		/// from an EntryStream.
		/// </summary>
		protected internal override bool SupportsMultipleFiles()
		{
			return true;
		}
	}
}
