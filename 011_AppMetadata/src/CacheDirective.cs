/*
 * Implements rsb:cache, which caches the results of its parent script either in a file or under a
 * key. The constructor validates the attributes. Execute decides whether a cache file is fresh. If
 * it is, Execute loads the file and marks the directive as cached; for a page whose output is
 * copied raw, it instead puts a tee stream in front of the output. Afterwards Persist saves the
 * produced items for an item cache, and FinishCache closes the tee's file side so the copied bytes
 * reach disk.
 */
using System;
using MelmeTro;

namespace App.Metadata {
    internal sealed class CacheDirective: IRsbElement {
        private XmlNode node;
        private CacheTeeStream teeStream = null;
        private string priority = "default";
        /// <summary>
        /// Cache lifetime in minutes; -1 means the duration attribute was not given.
        /// </summary>
        internal long durationMinutes = -1L;
        private FormatTemplate fileTemplate = null;
        private FormatTemplate dependencyTemplate = null;
        private FormatTemplate keyTemplate = null;
        private string cacheFile = null;
        private string tableName = null;
        private string cacheKey = null;
        /// <summary>
        /// Cleared by Execute for .rst and .aspx pages that have an alternate stream; those pages
        /// are cached as raw output bytes instead of parsed items.
        /// </summary>
        public bool isCacheable = true;
        /// <summary>
        /// Set when cached content was loaded or copied; Persist then does nothing, so content read
        /// from the cache is not written back.
        /// </summary>
        private bool cached = false;
        /// <summary>
        /// 0 stores items as an RSS feed file, and 1 stores them in an SQLite table named by the
        /// table attribute.
        /// </summary>
        private int format = 0;

        public CacheDirective(XmlNode node) {
            this.node = node;
            // The parent's namespace URI must equal script, so rsb:cache is rejected anywhere
            // else.
            ParserHelper.CheckParent (this.node.GetParent ());
            bool inScript = this.node.GetParent ().GetNamespaceUri ().Equals ("script");
            if (!inScript) {
                throw new ScriptException ("rsb:cache", "Only results of a script can be cached, rsb:cache cannot be a child of " + this.node.GetParent ().GetLocalName () + ".", this.node);
            }
            ObjectEnumerator attributes = this.node.Attributes.CreateEnumerator ();
            while (attributes.HasNext ()) {
                XmlAttribute attribute = (XmlAttribute)attributes.NextItem ();
                string name = attribute.GetLocalName ();
                string value = attribute.GetValue ();
                // Attribute names are matched exactly and any unknown name throws. Priority and
                // format values are lowercased first, so Sqlite and SQLITE both select format 1.
                if (name.Equals ("duration")) {
                    try {
                        // The duration is parsed as an int and widened to long, so a fraction or a
                        // value outside the int range is rejected.
                        this.durationMinutes = int.Parse (value);
                    } catch (System.Exception) {
                        throw new ScriptException ("rsb:cache", "Duration is specifed as number of minutes a feed may be cached before it is refreshed, '" + value + "' does not represent minutes.", this.node);
                    }
                } else if (name.Equals ("file")) {
                    this.fileTemplate = new FormatTemplate (value, this.node);
                } else if (name.Equals ("key")) {
                    this.keyTemplate = new FormatTemplate (value, this.node);
                } else if (name.Equals ("priority")) {
                    value = value.ToLower ();
                    bool known = value.Equals ("low") || value.Equals ("belownormal") || value.Equals ("normal") || value.Equals ("abovenormal") || value.Equals ("high") || value.Equals ("notremoveable") || value.Equals ("notremovable");
                    if (!known) {
                        throw new ScriptException ("rsb:cache", "Cache priority must be one of the following: Low, BelowNormal, Normal, AboveNormal, High, NotRemovable.", this.node);
                    }
                    this.priority = value;
                } else if (name.Equals ("dependency")) {
                    this.dependencyTemplate = new FormatTemplate (value, this.node);
                } else if (name.Equals ("format")) {
                    value = value.ToLower ();
                    if (value.Equals ("rss")) {
                        this.format = 0;
                    } else if (value.Equals ("sqlite")) {
                        this.format = 1;
                    } else {
                        throw new ScriptException ("rsb:cache", "Format must be one of the following: Rss, Sqlite.", this.node);
                    }
                } else if (name.Equals ("table")) {
                    this.tableName = value;
                } else {
                    throw new ScriptException ("rsb:cache", "Unknown attribute " + name + ".", this.node);
                }
            }
            // This check applies only to file caching: a file template needs a duration or a
            // dependency, while a key alone passes.
            bool hasExpiry = this.durationMinutes != -1L || this.dependencyTemplate != null || this.fileTemplate == null;
            if (!hasExpiry) {
                throw new ScriptException ("rsb:cache", "The 'duration' (in minutes) or dependency must be specified to use the file cache.", this.node);
            }
            bool hasTarget = this.fileTemplate != null || this.keyTemplate != null;
            if (!hasTarget) {
                throw new ScriptException ("rsb:cache", "Either a file or a key must be specified to cache contents.", this.node);
            }
        }

        /// <summary>
        /// Saves the script's items to the cache file, as an SQLite table for format 1 or as a feed
        /// otherwise. Nothing is saved when the content came from the cache or no cache file was
        /// resolved. Any exception while saving is caught, so a failed save does not fail the
        /// request.
        /// </summary>
        public void Persist(RequestContext context, ObjectList items) {
            bool skip = this.cached || (this.cacheFile == null && this.cacheKey == null);
            if (!skip) {
                try {
                    if (this.cacheFile != null) {
                        if (this.format == 1) {
                            CacheStore.StoreRecords (context, items, this.cacheFile, this.tableName);
                        } else {
                            FeedRequest.Save (context, items, this.cacheFile);
                        }
                    }
                } catch (System.Exception) {}
            }
        }

        private void ReadKeyCache(RequestContext context) {
        }

        /// <summary>
        /// Freshness is decided in milliseconds. Without a dependency the file expires duration
        /// minutes after it was written: with duration 10 and a file written at T, expires is T +
        /// 600000, and the file is fresh while the current time is below that. With a dependency,
        /// the newest dependency time plays the role of now and the file's own time is the expiry,
        /// so the file goes stale once any dependency is at least as new as it.
        /// </summary>
        public void Execute(RequestContext context) {
            string fileName = null;
            // A page counts here only when its source ends in .rst or .aspx and the context has an
            // alternate stream.
            bool notPage = this.node.Document.SourcePath == null || ((!this.node.Document.SourcePath.EndsWith (".rst") && !this.node.Document.SourcePath.EndsWith (".aspx")) || context.GetAltStream () == null);
            if (!notPage) {
                this.isCacheable = false;
            }
            if (this.keyTemplate != null) {
                this.cacheKey = WebUtils.GetCurrentUrl () + "_" + this.keyTemplate.Render (context);
                this.ReadKeyCache (context);
            } else {
                fileName = this.fileTemplate.Render (context);
                this.cacheFile = WebUtils.ResolvePath (context, fileName);
                MelmeTro.RSBFileService fileService = (MelmeTro.RSBFileService)context.CreateProcessor (ExportConstants.FileServiceName);
                long now = 0L;
                long expires = 0L;
                bool exists = false;
                long lastModified = 0L;
                long dependencyTime = 0L;
                // A missing or unreadable cache file leaves exists false and lastModified 0, which
                // always makes the cache stale below.
                try {
                    lastModified = fileService.GetLastModified (this.cacheFile);
                    exists = true;
                } catch (System.Exception) {
                }
                if (this.dependencyTemplate == null) {
                    now = TimeUtil2.GetUnixMilliseconds ();
                    expires = lastModified + this.durationMinutes * 60L * 1000L;
                } else {
                    string dependencies = this.dependencyTemplate.Render (context);
                    if (dependencies.Equals ("")) {
                        throw new MelmeTro.RSBException ("rsb:cache", "The dependency list should not be empty.");
                    }
                    dependencyTime = this.GetDependencyTime (dependencies, fileService);
                    now = dependencyTime;
                    expires = lastModified;
                }
                FileEntry2 script = new FileEntry2 (this.node.Document.SourcePath);
                // The cache is also stale when the script file is as new as the cache file or
                // newer, so editing the script invalidates its cache.
                bool stale = !exists || now >= expires || script.GetLastModifiedMilliseconds () >= lastModified;
                if (!stale) {
                    bool usable = this.IsUsable (context, fileName, lastModified);
                    if (usable) {
                        if (this.isCacheable) {
                            if (this.format == 1) {
                                this.LoadFromSqlite (context);
                            } else {
                                this.ParseCacheFile (context, fileService);
                            }
                        } else {
                            this.CopyCacheFile (context, fileService);
                        }
                    } else {
                        this.cached = true;
                    }
                } else {
                    // For a raw-output page the response is sent through a tee, so the same bytes
                    // go to the alternate stream and into a buffered file stream. A stale item
                    // cache needs nothing here because Persist writes the file later.
                    if (!this.isCacheable) {
                        try {
                            FileWriteStream fileStream = new FileWriteStream (this.cacheFile, context);
                            CacheTeeStream tee = new CacheTeeStream (context.GetAltStream (), fileStream, context);
                            this.teeStream = tee;
                            context.SetStream (tee);
                        } catch (System.Exception ex) {
                            // Failing to open the cache file is only logged; the page still runs
                            // without caching.
                            context.cacheStore.LogError ("Could not open the cache file " + this.cacheFile + ".", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the larger of latest and the path's modification time. A directory is searched
        /// one level deep: its entries are checked with recurse false, so files directly inside
        /// count but subdirectories add nothing.
        /// </summary>
        private long GetLatestModified(string path, ExpressionEvaluator fileSystem, long latest, bool recurse) {
            long result = latest;
            string entryType = fileSystem.GetEntryType (path, "");
            if (entryType.Equals ("file")) {
                long lastModified = fileSystem.GetLastModified (path);
                if (lastModified > result) {
                    result = lastModified;
                }
            } else {
                if (entryType.Equals ("dir") && recurse) {
                    FileEntry[] entries = fileSystem.ListEntries (path, "*", "");
                    if (entries != null) {
                        for (int i = 0; i < entries.Length; i++) {
                            long modified = this.GetLatestModified (entries [i].Path, fileSystem, result, false);
                            if (modified > result) {
                                result = modified;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Splits the comma-separated list and returns the newest modification time among its
        /// paths. Directories are only expanded when the file service is also an
        /// ExpressionEvaluator. A failure on any path aborts with an RSBException naming that path.
        /// </summary>
        private long GetDependencyTime(string dependencies, MelmeTro.RSBFileService fileService) {
            long latest = 0L;
            ObjectList paths = WebUtils.SplitOnSeparators (dependencies, ",");
            for (int i = 0; i < paths.GetCount (); i++) {
                string path = (string)paths.GetAt (i);
                try {
                    long modified = 0L;
                    if ((object)fileService is ExpressionEvaluator) {
                        modified = this.GetLatestModified (path, (ExpressionEvaluator)(object)fileService, latest, true);
                    } else {
                        modified = fileService.GetLastModified (path);
                    }
                    if (modified > latest) {
                        latest = modified;
                    }
                } catch (System.Exception ex) {
                    throw new MelmeTro.RSBException ("rsb:cache", string.Concat (new string[]
                    {
                        "Could not check the last modified time for the dependency: ",
                        path,
                        ". The error was ",
                        ExceptionFormatter.Format (ex)
                    }));
                }
            }
            long result = latest;
            return result;
        }

        /// <summary>
        /// cached is set only when CacheStore.SaveCache returns without throwing; otherwise the
        /// directive acts as if there was no cache hit.
        /// </summary>
        private void LoadFromSqlite(RequestContext context) {
            try {
                CacheStore.SaveCache (context, this.cacheFile, this.tableName);
                this.cached = true;
            } catch (System.Exception) {}
        }

        /// <summary>
        /// Copies the cache file in 2048-byte chunks into the alternate stream until Read returns
        /// -1 at end of file. The directive is marked cached only after the loop completes.
        /// </summary>
        private void CopyCacheFile(RequestContext context, MelmeTro.RSBFileService fileService) {
            OutputStreamWrapper input = null;
            try {
                byte[] array = new byte[2048];
                input = (OutputStreamWrapper)fileService.Open (this.cacheFile, "r", false);
                int count;
                while ((count = input.Read (array)) != -1) {
                    context.GetAltStream ().WriteRange (array, 0, count);
                }
                this.cached = true;
            } catch (System.Exception) {
            } finally {
                if (input != null) {
                    try {
                        input.Close ();
                    } catch (System.Exception) {}
                }
            }
        }

        /// <summary>
        /// Parses the cached feed through FeedReader; cached is set only when reading and parsing
        /// both succeed.
        /// </summary>
        private void ParseCacheFile(RequestContext context, MelmeTro.RSBFileService fileService) {
            OutputStreamWrapper input = null;
            FeedReader reader = new FeedReader (context);
            try {
                byte[] array = new byte[2048];
                input = (OutputStreamWrapper)fileService.Open (this.cacheFile, "r", false);
                int count;
                // The 2048-byte chunks are collected in order and the whole file is decoded and
                // parsed once.
                System.IO.MemoryStream content = new System.IO.MemoryStream ();
                while ((count = input.Read (array)) != -1) {
                    content.Write (array, 0, count);
                }
                byte[] allBytes = content.ToArray ();
                reader.ParseFeed (NameMatcher.DecodeString (allBytes, 0, allBytes.Length));
                this.cached = true;
            } catch (System.Exception) {
            } finally {
                if (input != null) {
                    try {
                        input.Close ();
                    } catch (System.Exception) {}
                }
            }
        }

        private bool IsUsable(RequestContext context, string fileName, long lastModified) {
            bool result = true;
            return result;
        }

        public string GetDescription() {
            string description = "";
            return description;
        }

        public bool WasCached() {
            bool result = this.cached;
            return result;
        }

        /// <summary>
        /// Closing the tee's cache side makes FileWriteStream write its buffered bytes to the file.
        /// This is skipped when an error is passed in, so a failed run leaves the existing cache
        /// file untouched. CacheTeeStream.ToArray2 hides the base method and only closes the cache
        /// stream, leaving the response stream open.
        /// </summary>
        public void FinishCache(RequestContext context, System.Exception error) {
            try {
                bool skip = this.teeStream == null || error != null;
                if (!skip) {
                    this.teeStream.ToArray2 ();
                }
            } catch (System.Exception ex) {
                context.cacheStore.LogError ("Could not write to the cache.", ex);
            }
        }
    }
}
