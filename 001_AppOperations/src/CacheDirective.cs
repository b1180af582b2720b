/*
 * Handles a cache directive that must sit directly under a script. The constructor validates its
 * attributes. Process then decides, on each request, whether the cache file is fresh enough to
 * serve. If it is, the file is replayed or copied to the output. If not, and the template is an
 * .rst or .aspx page with a response stream, the output is redirected through a TeeStream into a
 * CacheFileWriter; otherwise SaveCache writes the items later. Freshness is judged either by a
 * duration or by the modification times of dependency files. HandleFailure finishes the cache copy
 * only when no error occurred.
 */
using MelmeTro;
using System;

namespace App.Operations
{
	//-----------------------------------------------------------------------------
	/// rsb:cache Command
	/// @description 
    /// <p>rsb:cache stores the results of a script in the cache.</p>
    /// <p>      </p>
    /// <p>The attributes of rsb:cache are:</p>
    /// <p>      </p>
    /// <pre>&lt;rsb:cache&gt;</pre>
    /// <ul>
    /// <li>duration - The number of minutes before the cache is refreshed.

    /// <li>file - The cache file. Requires a duration or a dependency.

    /// <li>key - Specifies a key for the cache. Either a file or a key must be specified.

    /// <li>dependency - A comma separated list of files; the cache is refreshed when one of them changes.

    /// <li>format - * Optional *  Indicates the format of cache, Sqlite or Rss(default).

    /// <li>table - The table used by the Sqlite format.

    /// </ul>
    /// 
	internal sealed class CacheDirective : IDirective
	{
		// Data Members.
		private Element element;
		/// <summary>
		/// Set only when Process installs the tee; HandleFailure closes its cache side.
		/// </summary>
		private TeeStream cacheStream = null;
		private string priority = "default";
		/// <summary>
		/// Stays -1 when no duration attribute is given.
		/// </summary>
		internal long durationMinutes = -1;
		private CacheValue dependencyValue = null;
		private CacheValue fileValue = null;
		private CacheValue keyValue = null;
		internal string cacheFile = null;
		public bool allowCaching = true;
		private string cacheKey = null;
		private string tableName = null;
		/// <summary>
		/// Set once cached content has been served, and also makes SaveCache return early.
		/// </summary>
		private bool cached = false;
		/// <summary>
		/// 0 means a feed file and 1 means the CacheStore, which uses tableName.
		/// </summary>
		private int format = 0;


		// Constructor.
		public CacheDirective(Element element)
		{
			this.element = element;
			KeywordNodeFactory.CreateNode(this.element.nt());
			// Validation happens in the constructor, so a misplaced directive fails before any
			// request is processed.
			if (!this.element.nt().nn().Equals("script"))
			{
				throw new ScriptException("rsb:cache", "Only results of a script can be cached, rsb:cache cannot be a child of "
					+ this.element.nt().ng() + ".", this.element);
			}
			ObjectEnumerator attributes = this.element.clt.sz();
			while (attributes.HasNext())	
			{
				NameValueItem attribute = (NameValueItem)attributes.Next();
				string name = attribute.ng();
				string value = attribute.nn();

				if (name.Equals("duration"))
				{
					try 
					{
						// Parsed as a 32-bit int but stored as a long; text that is not a number
						// becomes a ScriptException.
						this.durationMinutes = System.Int32.Parse(value);
					}
					catch (System.Exception) 
					{
						throw new ScriptException("rsb:cache", "Duration is specifed as number of minutes a feed may be cached before it is refreshed, '" + value + "' does not represent minutes.", this.element);
					}
				}
				else if (name.Equals("file"))
				{
					fileValue = new CacheValue(value, this.element);
				}
				else if (name.Equals("key"))
				{
					keyValue = new CacheValue(value, this.element);
				}
				else if (name.Equals("priority"))
				{
					// Compared in lower case, so any casing works. Both spellings of notremovable
					// are accepted and stored as given.
					value = value.ToLower();
					if (!value.Equals("low") &&
						!value.Equals("belownormal") &&
						!value.Equals("normal") &&
						!value.Equals("abovenormal") &&
						!value.Equals("high") &&
						!value.Equals("notremoveable") &&
						!value.Equals("notremovable"))
					{
						throw new ScriptException("rsb:cache", "Cache priority must be one of the following: Low, BelowNormal, Normal, AboveNormal, High, NotRemovable.", this.element);
					}
					this.priority = value;
				}
				else if (name.Equals("dependency"))
				{
					this.dependencyValue = new CacheValue(value, this.element);
				}
				else if (name.Equals("format")) 
				{
					value = value.ToLower();
					if (value.Equals("rss")) 
					{
						this.format = 0;
					} 
					else if (value.Equals("sqlite")) 
					{
						this.format = 1;
					} 
					else 
					{
						throw new ScriptException("rsb:cache", "Format must be one of the following: Rss, Sqlite.", this.element);
					}
				}
				else if (name.Equals("table")) 
				{
					tableName = value;
				} 
				else 
				{
					throw new ScriptException("rsb:cache", "Unknown attribute " + name + ".", this.element);
				}	
			}
			// A file cache needs some way to expire, so it requires a duration or a dependency; a
			// key alone does not.
			if ((this.durationMinutes == -1) && (this.dependencyValue == null) && (fileValue != null))
			{
				throw new ScriptException("rsb:cache", "The 'duration' (in minutes) or dependency must be specified to use the file cache.", this.element);
			}
			if ((keyValue == null) && (fileValue == null))
			{
				throw new ScriptException("rsb:cache", "Either a file or a key must be specified to cache contents.", this.element);
			}
		}

		//-------------------------------------------------------------------------
		/// Function Command.SaveCache
		/// @description 
		/// Stores the items of the response in the cache file.
		/// \param context the running context.
		public void SaveCache(RequestContext context, ObjectList items) 
		{
			// Only cacheFile leads to a write, so a key-only directive saves nothing here.
			// Exceptions are swallowed, so a failed save does not fail the request.
			if (cached || ((cacheFile == null) && (this.cacheKey == null)))
			{
				return;
			}
			try 
			{
				if (cacheFile != null)
				{
					if (format == 1) 
					{
						CacheStore.SaveItems(context, items, cacheFile, tableName);
					} 
					else 
					{
						FeedFile.K(context, items, cacheFile);
					}
				}
			}
			catch (System.Exception)
			{
			}
		}

		private void PrepareKeyedCache(RequestContext context)
		{
		}

		// Override Methods.
		public void Process(RequestContext context)
		{
			// For these page templates with a live response stream, raw bytes are cached and
			// copied back instead of being replayed as feed items.
			if (this.element.w.cnn != null && (this.element.w.cnn.EndsWith(".rst") || this.element.w.cnn.EndsWith(".aspx")) && context.nH() != null) {
				this.allowCaching = false;
			}

			string fileName = null;

			RSBFileService _fs;

			long _lastModified = 0;
			long _renewTime = 0;

			bool _exists = false;
			long _lastModifiedFile = 0;
			long _depModified = 0;


			if (this.keyValue != null)
			{
				// Prefixing the current server URL keeps the same key on different server URLs
				// apart.
				this.cacheKey = WebHelpers.GetCurrentServerUrl() + "_" + this.keyValue.sj(context);

				this.PrepareKeyedCache(context);
				return;
			}

			fileName = fileValue.sj(context);

			this.cacheFile = WebHelpers.ResolvePath(context, fileName);

			_fs = (RSBFileService) context.sw(Constants.sH);

			try 
			{
				// GetLastModified throwing is treated as "no cache file", so _exists stays false.
				_lastModifiedFile = _fs.GetLastModified(cacheFile);
				_exists = true;
			} 
			catch (System.Exception) 
			{
			}

			if (this.dependencyValue != null)
			{
				string dependencies = this.dependencyValue.sj(context);
				if (dependencies.Equals(""))
				{
					throw new MelmeTro.RSBException("rsb:cache", "The dependency list should not be empty.");
				}
				// In dependency mode the cache is fresh while the newest dependency is older than
				// the cache file. For example, a dependency at 1000 ms and a cache file at 2000 ms
				// gives 1000 < 2000, so it is fresh.
				_depModified = this.GetDependencyModified(dependencies, _fs);
				_lastModified = _depModified;
				_renewTime = _lastModifiedFile;
			}
			else
			{
				// In duration mode, a cache file written at T with a duration of 10 minutes renews
				// at T + 600000 ms, and the current time must be below that.
				_lastModified = Clock.CurrentUnixMillis();
				_renewTime = _lastModifiedFile + durationMinutes * 60L * 1000L;
			}

			// The template itself must also be older than the cache file, so editing the template
			// forces a refresh.
			FileEntry _feed = new FileEntry(this.element.w.cnn);

			// Check to see if the template file has been modified and we need to check for updates.
			if (_exists && _lastModified < _renewTime && _feed.GetLastWriteUnixMillis() < _lastModifiedFile)
			{
				bool _upToDate = this.IsUpToDate(context, fileName, _lastModifiedFile);

				if (_upToDate)
				{
					if (this.allowCaching)
					{
						if (this.format == 1) {
							this.LoadFromStore(context);
						} else {
							this.ReplayFeed(context, _fs);
						}
					}
					else
					{
						this.CopyToOutput(context, _fs);
					}
				}
				else 
				{
					cached = true;
				}
			}
			else  
			{
				// When stale or missing, only raw-byte mode sets up the tee here; in feed mode
				// SaveCache writes the file later.
				if (!this.allowCaching) 
				{
					try 
					{
						CacheFileWriter _out = new CacheFileWriter(cacheFile, context);
						TeeStream _out2 = new TeeStream(context.nH(), _out, context);
						this.cacheStream = _out2;
						// From here on the script's output goes both to the response and to the
						// buffered cache file.
						context.ns(_out2);
					} 
					catch (System.Exception e) 
					{
						// If opening fails, the error is logged and the output stream is left as
						// it was.
						context.ata.sr("Could not open the cache file " + cacheFile + ".", e);
					}
				}
			}
		}

		/// <summary>
		/// Returns the larger of latest and the file times found. A directory is scanned only one
		/// level deep, because children are checked with recurse false, so subdirectories inside it
		/// add nothing.
		/// </summary>
		private long GetLatestModified(string path, FileReader reader, long latest, bool recurse)
		{
			long result = latest;
			string kind = reader.w(path, "");
			long modified;

			if (kind.Equals("file"))
			{
				modified = reader.GetLastModified(path);
				if (modified > result)
				{
					result = modified;
				}
			}
			else if (kind.Equals("dir") && recurse)
			{
				global::FileEntry[] entries = reader.n(path, "*", "");
				if (entries != null) 
				{
					for (int k = 0; k < entries.Length; k++) 
					{
						// Note the false here... don't allow multiple recursive
						// searches, so as not to create a recursive loop on a
						// large hierarchy of files.
						modified = this.GetLatestModified(entries[k].s, reader, result, false);
						if (modified > result) 
						{
							result = modified;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Splits the list on commas and returns the newest time, or 0 when there are no paths. A
		/// failure on any path is rethrown as an RSBException naming that path.
		/// </summary>
		private long GetDependencyModified(string dependencies, RSBFileService fileService)
		{
			long latest = 0;
			ObjectList paths = WebHelpers.SplitTokens(dependencies, ",");
			for (int  k = 0; k < paths.ItemCount(); k++) 
			{
				string path = (string) paths.GetAt(k);
				
				try 
				{
					long modified = 0;
					// Only a FileReader can tell files from directories; other services are asked
					// for one file time.
					if (fileService is FileReader)
					{
						modified = this.GetLatestModified(path, (FileReader)fileService, latest, true);
					}
					else 
					{
						modified = fileService.GetLastModified(path);
					}
					
					if (modified > latest) 
					{
						latest = modified;
					}
				} catch (System.Exception ex) {
					throw new MelmeTro.RSBException("rsb:cache", "Could not check the last modified time for the dependency: " + path + ". The error was " + ExceptionFormatter.sM(ex));
				}
			}
			return latest;
		}

		/// <summary>
		/// Passes the cache file and table to CacheStore.SaveCache; cached becomes true only if
		/// that call returns normally, and errors are swallowed.
		/// </summary>
		private void LoadFromStore(RequestContext context)  
		{
			try 
			{
				CacheStore.SaveCache(context, this.cacheFile, this.tableName);
				this.cached = true;
			} 
			catch (System.Exception) 
			{
			}
		}

		/// <summary>
		/// Copies the file in 2048-byte chunks until Read returns -1. On any error the error is
		/// swallowed and cached stays false.
		/// </summary>
		private void CopyToOutput(RequestContext context, RSBFileService fileService) 
		{
			StreamAdapter input = null;
			try 
			{
				byte[] buffer = new byte[2048];
				input = (StreamAdapter)fileService.Open(this.cacheFile, "r", false);
				int read;
				while ((read = input.Read(buffer)) != -1) 
				{
					context.nH().WriteRange(buffer, 0, read);
				}
				this.cached = true;
			} 
			catch (System.Exception)
			{
			} 
			finally 
			{
				if (input != null) 
				{
					try 
					{
						input.Close();
					} 
					catch (System.Exception) 
					{
					}
				}
			}
		}

		/// <summary>
		/// Each 2048-byte chunk is converted to text on its own and passed to a ChunkWriter; cached
		/// is set only once the whole file has been read.
		/// </summary>
		private void ReplayFeed(RequestContext context, RSBFileService fileService) 
		{
			StreamAdapter input = null;
			ChunkWriter writer = new ChunkWriter(context);

			try 
			{
				byte[] buffer = new byte[2048];
				input = (StreamAdapter)fileService.Open(this.cacheFile, "r", false);
				int read;

				while ((read = input.Read(buffer)) != -1) 
				{
					writer.r(ByteConverter.I(buffer, 0, read));
				}
				this.cached = true;
			} 
			catch (System.Exception)
			{
			} 
			finally 
			{
				if (input != null) 
				{
					try 
					{
						input.Close();
					} 
					catch (System.Exception) 
					{
					}
				}
			}
		}		


		private bool IsUpToDate(RequestContext context, string fileName, long lastModified) 
		{
			bool upToDate = true;

			return upToDate;
		}
	    
		// Assorted other object function overrides.
		public string GetText()
		{
			string text = "";
			return text;
		}

		public bool IsCached() 
		{
			bool result = this.cached;
			return result;
		}
		
		/// <summary>
		/// The cache side is closed only when error is null, and for a CacheFileWriter closing is
		/// what writes the file. After a failure the cache copy is left unwritten. A failed write
		/// is logged, not rethrown.
		/// </summary>
		public void HandleFailure(RequestContext context, System.Exception error)
		{
			try
			{
				if ((this.cacheStream != null) && (error == null))
				{
					this.cacheStream.ToArray2();
				}
			}
			catch (System.Exception e)
			{
				context.ata.sr("Could not write to the cache.", e);
			}
		}
	}
}
