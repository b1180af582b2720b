/*
 * Implements output caching for scripts through the rsb:cache keyword. CacheElement parses the
 * attributes, and Load compares file times to decide whether the cached copy is fresh. A fresh
 * copy is replayed either as parsed items (RSS feed or SQLite table) or as raw bytes copied to the
 * parent writer. When the copy is stale and the script writes raw output, TeeStream sends each
 * write both to the real writer and to a FileWriteStream2 that buffers in memory. OnComplete then
 * closes only that branch, which saves the file. For item output, StoreResult saves the produced
 * items instead.
 */
using System;
using System.IO;
namespace FormulaEngine
{

	
    /// <summary>
    /// Buffers every written byte in memory. The bytes reach the target file through the file
    /// service only on Close.
    /// </summary>
    class FileWriteStream2 : StreamWrapper3
    {
        private ByteBuffer buffer = null;

        private bool noCache = true;
        private FeedContext context = null;
        private string outfile = null;

        public FileWriteStream2(string outfile, FeedContext context)
            : base()
        {
            this.noCache = false;
            this.buffer = new ByteBuffer();
            this.context = context;
            this.outfile = outfile;
        }

        public override void Close()
        {
            byte[] inb = this.buffer.ToArray();
            // The constructor sets noCache to false, so Close always attempts the write.
            if (!noCache)
            {
                MelmeTro.RSBFileService mds = (MelmeTro.RSBFileService)this.context.CreateHandler(ConfigKeys.FileService);
                try
                {
                    StreamWrapper3 os = (StreamWrapper3)mds.OpenWrite(this.outfile, "wf", true);
                    os.WriteBlock(inb, 0, inb.Length);
                    os.Close();
                }
                catch (MelmeTro.RSBException re)
                {
                    // A file-service RSBException is rethrown as an IOException with the same
                    // message.
                    throw new System.IO.IOException(re.GetMessage());
                }
            }
        }

        public override void Write(byte[] buffer)
        {
            this.buffer.Append(buffer);
        }

        public override void Write(int i)
        {
            this.buffer.WriteValue(i);
        }
    }

    /// <summary>
    /// Duplicates each write to a primary stream and a secondary cache stream.
    /// </summary>
    class TeeStream : StreamWrapper3
    {
        private FeedContext context = null;
        /// <summary>
        /// When true, a failing cache write is logged and the secondary stream dropped, so later
        /// writes reach the primary only and the response continues.
        /// </summary>
        public bool SwallowErrors = true;
        private StreamWrapper3 primaryStream = null;
        private StreamWrapper3 secondaryStream = null;

        public TeeStream(StreamWrapper3 primaryStream, StreamWrapper3 secondaryStream, FeedContext context)
            : base()
        {
            this.primaryStream = primaryStream;
            this.secondaryStream = secondaryStream;
            this.context = context;
        }

        /// <summary>
        /// Both fields are nulled after closing, so a repeated Close, or a Close after ToArray2,
        /// does not close them again.
        /// </summary>
        public override void Close()
        {
            if (this.primaryStream != null)
            {
                this.primaryStream.Close();
                this.primaryStream = null;
            }
            if (this.secondaryStream != null)
            {
                this.secondaryStream.Close();
                this.secondaryStream = null;
            }
        }

        /// <summary>
        /// Closes only the secondary stream, which for a FileWriteStream2 saves the cache file, and
        /// leaves the primary open.
        /// </summary>
        public new void ToArray2()
        {
            if (this.secondaryStream != null)
            {
                this.secondaryStream.Close();
                this.secondaryStream = null;
            }
        }

        public override void Flush()
        {
            if (this.primaryStream != null)
            {
                this.primaryStream.Flush();
            }
            if (this.secondaryStream != null)
            {
                this.secondaryStream.Flush();
            }
        }

        /// <summary>
        /// The primary always receives the bytes first. With SwallowErrors false, a cache failure
        /// reaches the caller after the primary was written.
        /// </summary>
        public override void Write(byte[] buffer)
        {
            if (this.primaryStream != null)
            {
                this.primaryStream.Write(buffer);
            }
            if (this.secondaryStream != null)
            {
                if (!this.SwallowErrors)
                {
                    this.secondaryStream.Write(buffer);
                    return;
                }
                try
                {
                    this.secondaryStream.Write(buffer);
                }
                catch (System.Exception be)
                {
                    this.context.CacheManager.LogError("Could not write to cache stream.", be);
                    this.secondaryStream = null;
                }
            }
        }

        /// <summary>
        /// Same routing as the byte-array overload, for a single value.
        /// </summary>
        public override void Write(int i)
        {
            if (this.primaryStream != null)
            {
                this.primaryStream.Write(i);
            }
            if (this.secondaryStream != null)
            {
                if (!this.SwallowErrors)
                {
                    this.secondaryStream.Write(i);
                    return;
                }
                try
                {
                    this.secondaryStream.Write(i);
                }
                catch (System.Exception be)
                {
                    this.context.CacheManager.LogError("Could not write to cache stream.", be);
                    this.secondaryStream = null;
                }
            }
        }
    }

	/// <summary> Holds the parsed content of the MelmeTro:Cache method. </summary>
	class CacheElement : ElementHandlerBase
	{
		private const int FormatRss = 0;
		private const int FormatSqlite = 1;

		private XmlNode node;
		private TeeStream teeStream = null;
		private string priority = "default";
		/// <summary>
		/// -1 means no duration was given.
		/// </summary>
		internal long durationMinutes = - 1;
		private FormatParser fileExpr = null;
		private FormatParser dependencyExpr = null;
		private FormatParser keyExpr = null;
		/// <summary>
		/// Resolved cache file path, set by Load only for file caching. Together with dependencyKey
		/// it gates StoreResult.
		/// </summary>
		private string cachedPath = null;
		private string tableName = null;
		private string dependencyKey = null;
		/// <summary>
		/// Cleared by Load when the script writes raw output, so the cache stores and replays bytes
		/// instead of items.
		/// </summary>
		public bool shouldCache = true;
		/// <summary>
		/// Set once content has been replayed from the cache. IsCached reports it, and StoreResult
		/// then skips saving.
		/// </summary>
		private bool cacheLoaded = false;
		private int format = 0;

		/// <summary>
		/// Requires the parent element to be in the 'script' namespace. Each attribute is checked
		/// as it is read: an unknown name, a non-integer duration, or an unlisted priority or
		/// format throws with the node's location.
		/// </summary>
		public CacheElement(XmlNode rsbNode)
		{
			this.node = rsbNode;
			KeywordFactory.CreateHandler(this.node.GetParent());
			if (!this.node.GetParent().GetNamespaceUri().Equals("script"))
			{
				throw new LocatedScriptException("rsb:cache", "Only results of a script can be cached, rsb:cache cannot be a child of " + this.node.GetParent().GetName() + ".", this.node);
			}
			ArrayListCursor it = this.node.attributes.CreateCursor();
			while (it.IsAtEnd())
			{
				XmlAttribute2 startEl = (XmlAttribute2) it.NextItem();
				string name = startEl.GetLocalName();
				string val = startEl.GetValue();
				if (name.Equals("duration"))
				{
					try
					{
						// Duration is whole minutes parsed as a 32-bit integer, so '30' is
						// accepted and '1.5' is rejected.
						this.durationMinutes = System.Int32.Parse(val);
					}
					catch (System.Exception)
					{
						throw new LocatedScriptException("rsb:cache", "Duration is specifed as number of minutes a feed may be cached before it is refreshed, '" + val + "' does not represent minutes.", this.node);
					}
				}
				else
				{
					if (name.Equals("file"))
					{
						this.fileExpr = new FormatParser(val, this.node);
					}
					else
					{
						if (name.Equals("key"))
						{
							this.keyExpr = new FormatParser(val, this.node);
						}
						else
						{
							if (name.Equals("priority"))
							{
								// Priority is matched case-insensitively, and both spellings of
								// notremovable pass.
								val = val.ToLower();
								
								if (!(val.Equals("low") || val.Equals("belownormal") || val.Equals("normal") || val.Equals("abovenormal") || val.Equals("high") || val.Equals("notremoveable") || val.Equals("notremovable")))
								{
									throw new LocatedScriptException("rsb:cache", "Cache priority must be one of the following: Low, BelowNormal, Normal, AboveNormal, High, NotRemovable.", this.node);
								}
								this.priority = val;
							}
							else
							{
								if (name.Equals("dependency"))
								{
									this.dependencyExpr = new FormatParser(val, this.node);
								}
								else
								{
									if (name.Equals("format"))
									{
										val = val.ToLower();
										if (val.Equals("rss"))
										{
											this.format = FormatRss;
										}
										else
										{
											if (val.Equals("sqlite"))
											{
												this.format = FormatSqlite;
											}
											else
											{
												throw new LocatedScriptException("rsb:cache", "Format must be one of the following: Rss, Sqlite.", this.node);
											}
										}
									}
									else
									{
										if (name.Equals("table"))
										{
											this.tableName = val;
										}
										else
										{
											throw new LocatedScriptException("rsb:cache", "Unknown attribute " + name + ".", this.node);
										}
									}
								}
							}
						}
					}
				}
			}
			// A file cache needs either a duration or a dependency to judge freshness. Any cache
			// needs a file or a key.
			if (this.durationMinutes == - 1 && this.dependencyExpr == null && this.fileExpr != null)
			{
				throw new LocatedScriptException("rsb:cache", "The 'duration' (in minutes) or dependency must be specified to use the file cache.", this.node);
			}
			if (this.fileExpr == null && this.keyExpr == null)
			{
				throw new LocatedScriptException("rsb:cache", "Either a file or a key must be specified to cache contents.", this.node);
			}
		}
		/// <summary>
		/// Saves the produced items only when nothing was loaded and a path is set, as a SQLite
		/// table or a feed file depending on the format. Every exception is swallowed, so a cache
		/// failure does not fail the request.
		/// </summary>
		public void StoreResult(FeedContext context, ObjectList3 s)
		{
			if (!cacheLoaded && (cachedPath != null || dependencyKey != null))
			{
				try
				{
					if (cachedPath != null)
					{
						if (format == FormatSqlite)
						{
							SqliteCacheStore.StoreCache(context, s, cachedPath, tableName);
						}
						else
						{
							CachedFeedWriter.SaveToFile(context, s, cachedPath);
						}
					}
				}
				catch (System.Exception)
				{
				}
			}
		}
		public void Load(FeedContext context)
		{
			string path = null;
			string scriptPath = this.node.document.FilePath;
			// Raw-output scripts (.rst or .aspx) that have a parent writer are cached as bytes
			// rather than items.
			if (scriptPath != null && (scriptPath.EndsWith(".rst") || scriptPath.EndsWith(".aspx")) && context.GetParentWriter() != null)
			{
				this.shouldCache = false;
			}
			if (this.keyExpr != null)
			{
				// Keyed caching only builds dependencyKey from the server base URL and the
				// evaluated key. No freshness check happens here.
				dependencyKey = RequestHelpers.GetServerBaseUrl() + "_" + this.keyExpr.Evaluate(context);
			}
			else
			{
				MelmeTro.RSBFileService mds;
				long referenceTime = 0;
				long expiryTime = 0;
				bool hasCachedModifiedTime = false;
				long cacheLastModified = 0;
				long dependLastModified = 0;
				System.Exception uex;
				path = this.fileExpr.Evaluate(context);
				cachedPath = RequestHelpers.ResolvePath(context, path);
				mds = (MelmeTro.RSBFileService) context.CreateHandler(ConfigKeys.FileService);
				try
				{
					// If the cache file's time cannot be read, hasCachedModifiedTime stays false
					// and the cache counts as stale.
					cacheLastModified = mds.GetLastModified(cachedPath);
					hasCachedModifiedTime = true;
				}
				catch (System.Exception e)
				{
					uex = e;
				}
				// With a dependency, the cache is fresh when the newest dependency is older than
				// the cache file. Otherwise it is fresh while now is before the cache time plus
				// the duration; 30 minutes adds 1,800,000 ms.
				if (this.dependencyExpr != null)
				{
					string dependPath = this.dependencyExpr.Evaluate(context);
					if (!dependPath.Equals(""))
					{
						dependLastModified = GetDependencyModified(dependPath, mds);
					}
					else
					{
						throw new MelmeTro.RSBException("rsb:cache", "The dependency list should not be empty.");
					}
					referenceTime = dependLastModified;
					expiryTime = cacheLastModified;
				}
				else
				{
					referenceTime = TimeUtility.CurrentUnixMillis();
					expiryTime = cacheLastModified + durationMinutes * 60 * 1000;
				}
				FileEntry2 srcFile = new FileEntry2(scriptPath);
				// The script file must also be older than the cache, so editing the script
				// invalidates it.
				if (hasCachedModifiedTime && referenceTime < expiryTime && srcFile.GetLastWriteUnixMillis() < cacheLastModified)
				{
					if (this.CacheExists(context, path, cacheLastModified))
					{
						if (this.shouldCache)
						{
							if (format == FormatSqlite)
							{
								LoadSqliteCache(context);
							}
							else
							{
								ParseCachedFeed(context, mds);
							}
						}
						else
						{
							// Raw output is replayed byte for byte to the parent writer.
							CopyCachedContent(context, mds);
						}
					}
					else
					{
						this.cacheLoaded = true;
					}
				}
				else
				{
					// Stale raw output is teed into a file stream, so it reaches the client and
					// the cache in one pass. If that setup fails, the error is logged and the
					// script runs uncached.
					if (!shouldCache)
					{
						try
						{
							FileWriteStream2 fileStream = new FileWriteStream2(cachedPath, context);
							this.teeStream = new TeeStream(context.GetParentWriter(), fileStream, context);
							context.SetParentWriter(this.teeStream);
						}
						catch (System.Exception exr)
						{
							uex = exr;
							context.CacheManager.LogError("Could not open the cache file " + cachedPath + ".", uex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the later of dependLastModified and the path's modification time. For a
		/// directory with recursive set, each entry is checked with recursive false. Only files
		/// directly inside therefore count, and subdirectories add nothing.
		/// </summary>
		private long GetLatestModified(string path, IFileService mds, long dependLastModified, bool recursive)
		{
			long newLast = dependLastModified;
            string pathType = mds.GetEntryType(path, "");
            if (pathType.Equals("file"))
			{
				long fMod = mds.GetLastModified(path);
				if (fMod > newLast)
				{
					newLast = fMod;
				}
			}
            else if (pathType.Equals("dir") && recursive)
			{
				FileEntry[] ms2 = mds.ListEntries(path, "*", "");
				if (ms2 != null)
				{
					for (int x = 0; x < ms2.Length; x++)
					{
                            long fMod = GetLatestModified(ms2[x].Path, mds, newLast, false);
                            if (fMod > newLast)
                            {
                                newLast = fMod;
                            }
					}
				}
			}
			return newLast;
		}

		/// <summary>
		/// Splits a comma-separated list such as 'a.xml, data', trims each entry and returns the
		/// newest time found. Directories are scanned only when the file service also implements
		/// IFileService. Any failure throws with the offending path.
		/// </summary>
		private long GetDependencyModified(string s, MelmeTro.RSBFileService pg)
		{
			long dependLast = (long) (0);
			ObjectList3 filesOrDirs = RequestHelpers.SplitTrimmed(s, ",");

			for (int i = 0; i < filesOrDirs.CountItems(); i++)
			{
				string path = (string) filesOrDirs.GetObject(i);
				try
				{
					long modTime = 0;
					if ((object)pg is IFileService)
					{
						modTime = GetLatestModified(path, (IFileService)(object)pg, dependLast, true);
					}
					else
					{
						modTime = pg.GetLastModified(path);
					}
					if (modTime > dependLast)
					{
						dependLast = modTime;
					}
				}
				catch (System.Exception e)
				{
                    throw new MelmeTro.RSBException("rsb:cache", "Could not check the last modified time for the dependency: " + path + ". The error was " + CodedException.GetExceptionMessage(e));
				}
			}
			return dependLast;
		}

		/// <summary>
		/// A failure leaves cacheLoaded false, so the script runs normally.
		/// </summary>
		private void LoadSqliteCache(FeedContext context)
		{
			try
			{
				SqliteCacheStore.LoadCache(context, cachedPath, tableName);
				cacheLoaded = true;
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Copies the cache file in 2048-byte chunks until Read returns -1. Only a complete copy
		/// sets cacheLoaded, and a failure lets the script run.
		/// </summary>
		private void CopyCachedContent(FeedContext context, MelmeTro.RSBFileService pg)
		{
		    StreamWrapper3 inputStream = null;
		    try
		    {
		        var array = new byte[2048];
		        inputStream = (StreamWrapper3) pg.Open(cachedPath, "r", false);
		        int len;
		        while ((len = inputStream.Read(array)) != -1)
		        {
		            context.GetParentWriter().WriteBlock(array, 0, len);
		        }
		        this.cacheLoaded = true;
		    }
		    catch (Exception)
		    {
		    }
		    finally
		    {
                if (inputStream != null)
                {
                    try
                    {
                        inputStream.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
		}
		/// <summary>
		/// Reads the whole file into memory, decodes it as text and parses it with a FeedParser
		/// bound to the context. A failure leaves cacheLoaded false.
		/// </summary>
		private void ParseCachedFeed(FeedContext context, MelmeTro.RSBFileService pg)
		{
				StreamWrapper3 inputStream = null;
				FeedParser parser = new FeedParser(context);
				try
				{
					byte[] bytes = new byte[2048];
					int len;
					inputStream = (StreamWrapper3) pg.Open(cachedPath, "r", false);
					MemoryStream content = new MemoryStream();
					while ((len = inputStream.Read(bytes)) != - 1)
					{
						content.Write(bytes, 0, len);
					}
					byte[] allBytes = content.ToArray();
					parser.ParseFeed(TextConverter.BytesToStringRange(allBytes, 0, allBytes.Length));
					this.cacheLoaded = true;
				}
				catch (System.Exception)
				{
				}
                finally
                {
                    if (inputStream != null)
                    {
                        try
                        {
                            inputStream.Close();
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
		}

		private bool CacheExists(FeedContext context, string path, long cacheModTime)
		{
            return true;
		}

		public string Text()
		{
			string toString = "";
			return toString;
		}

		public bool IsCached()
		{
			bool cacheExists = cacheLoaded;
			return cacheExists;
		}

		/// <summary>
		/// Saves the teed cache file only when the script ended without an exception. After a
		/// failure, the buffered bytes are not written here.
		/// </summary>
		public void OnComplete(FeedContext context, System.Exception re)
		{
			try
			{
				if (this.teeStream != null && re == null)
				{
					this.teeStream.ToArray2();
				}
			}
			catch (System.Exception be)
			{
				context.CacheManager.LogError("Could not write to the cache.", be);
			}
		}
		
	}
}
