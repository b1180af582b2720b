/*
 * Holds one connection's settings and uses them to find, run and cache the schema scripts (.rsd
 * and .rsb files in the location folder or embedded resources) that describe tables, views,
 * procedures and their columns. Settings are stored as strings in a lookup with normalized keys.
 * InitializeCache reads the settings files and dynamic defaults, builds the script engine and
 * cache database, and computes a connection signature. That signature keys a schema cache which
 * can be shared between instances through a static map guarded by syncRoot. Discovery results may
 * also be kept in metadata tables of the cache database, and cache event scripts can be called
 * around cache writes. A caller sets properties, opens the connection, runs queries or schema
 * calls, then calls CloseAndReport, which runs the disconnect script before releasing resources.
 */
using System;

using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using MelmeTro;

namespace App.Operations
{
	/// <summary>
	/// Most settings are read from the properties lookup each time a getter runs, so a changed
	/// property takes effect at the next read; maxPrecision and ignoredTypes are exceptions,
	/// because they are read once and kept in fields.
	/// </summary>
	public class CacheConnection : F,P
	{
		internal ty primaryCache;
		internal ty secondaryCache;
		internal ty metadataCache;
		internal ty tempDatabase;
		internal sL queryResultCache;
		/// <summary>
		/// GetCacheConnection and InitializeCache compare the configured cache provider with this
		/// value, without regard to case. Only this provider can have a file-based cache connection
		/// built automatically when none is given.
		/// </summary>
		public static string DefaultProvider = tQ.g;
		private string cacheFileName;
		/// <summary>
		/// Guards the static globalCaches map and the column writes in CacheColumns, so it is
		/// shared by every instance in the process.
		/// </summary>
		public static object syncRoot = new object();
		/// <summary>
		/// These key strings are lowercase with no spaces, which is the form StoreProperty gives to
		/// every stored name; a lookup through properties with one of them directly finds the
		/// stored value.
		/// </summary>
		public static string FeedKey = "feed";
		public static string RsbFolderKey = "rsbfolder";
		public static string RsbScriptKey = "rsbscript";
		public static string CachePartialKey = "cachepartial";
		public static string CacheMetadataKey = "cachemetadata";
		public static string SchemaCacheScopeKey = "schemacachescope";
		public static string AllowCustomFunctionsKey = "allowcustomfunctions";
		public static string StoreUppercaseKey = "storesuppercaseidentifiers";
		public static string StoreLowercaseKey = "storeslowercaseidentifiers";
		public static string EnforcePrimaryKeysKey = "enforceprimarykeys";
		public static string CacheAutoCommitKey = "cacheautocommit";
		public static string ReplaceInvalidDatesKey = "replaceinvaliddateswithnull";
		public static string EnableMultipleSyncsKey = "enablemultiplesyncs";
		public static string PreloadDataKey = "preloaddata";
		public static string PreloadDataLocationKey = "preloaddatalocation";
		public static string EnableCacheEventsKey = "enablecacheevents";
		public static string CultureKey = "culture";
		/// <summary>
		/// Paging state for the current query. UpdateCurrentPage replaces it when a new next-rows
		/// token arrives and clears it otherwise. ExecuteCachedQuery resumes from it.
		/// </summary>
		internal y currentPage;
		private nj queryProcessor;
		internal LogFormats rsbConnection;
		/// <summary>
		/// Set to true only at the very end of InitializeCache, after every step has succeeded, and
		/// reset by CloseConnection.
		/// </summary>
		private bool isOpen;
		private int openCount;
		private bool tracingEnabled;
		/// <summary>
		/// Set by GetCacheConnection when it had to build a cache file path itself because no
		/// cachelocation was configured.
		/// </summary>
		private bool cacheLocationGenerated;
		private MelmeTro.RSBItem lastInfoItem;
		/// <summary>
		/// Empty until InitializeCache sets it from BuildConnectionString(false). It is the key for
		/// all schema caching, so two connections whose sorted, non-hidden properties match share
		/// the cached schema when the scope is global.
		/// </summary>
		private string connectionSignature;
		private QueryResult pendingResult;
		public static string ConnectionObjectKey = "connectionobject";
		public static string ConnectionUidKey = "connectionuid";
		/// <summary>
		/// Keys are lowercase with all whitespace removed (see StoreProperty). ReleaseResources
		/// replaces the lookup with an empty one.
		/// </summary>
		private Lookup<string, string> properties;
		private ItemList<MelmeTro.RSBItem> cachedItems;
		/// <summary>
		/// Per-instance schema cache, used in place of the shared map when schemacachescope is not
		/// "global". It is replaced once it reports itself expired.
		/// </summary>
		internal ResultCache globalCache;
		/// <summary>
		/// Shared by all instances and keyed by the lowercased connection signature; every access
		/// goes through GetGlobalCache under syncRoot.
		/// </summary>
		internal static Lookup<string, ResultCache> globalCaches = new Lookup<string, ResultCache>();
		public string cachedItemsKey;
		public ParameterScope primaryParameters;
		public ss secondaryParameters;
		public sn tertiaryParameters;
		/// <summary>
		/// -1 turns off the row-count check in ExecuteCore. Any other value makes a Query run with
		/// more rows than this set hasMoreResults.
		/// </summary>
		public int maxCacheItems;
		public bool hasMoreResults;
		/// <summary>
		/// Set by WriteCacheBegin and stamped on every later insert, delete and info event.
		/// WriteCacheEnd sends it and then resets it to "".
		/// </summary>
		private string transactionId;
		private string engineName;
		private ItemList<string> ignoredTypes;
		/// <summary>
		/// -1 means the maxprecision property has not been read yet, and 0 means no override.
		/// AdjustSize reads the property on first use and keeps the result for the connection's
		/// lifetime.
		/// </summary>
		private int maxPrecision;
		private string engineFolder;
		public EngineProxy cacheWriter;
		/// <summary>
		/// Filled by PrepareQueryColumns for the current command. Keys are uppercased column names,
		/// and GetFormula and GetConstant read them back the same way.
		/// </summary>
		private Lookup<string, FormulaDefinition> formulaColumns;
		private Lookup<string, ConstantExpression> constantColumns;
		internal IndexLock identityQuery;
		internal sa emptyValueMode;
		internal sa nullValueMode;
		internal string cacheKey;
		internal OAuthManager oauthHandler;
		private bool hasQueryFilter;
		/// <summary>
		/// -1 until InitializeCache finds a querycache property; a positive value enables the
		/// shared query result cache.
		/// </summary>
		internal int queryCacheSize;
		/// <summary>
		/// Lifetime passed to the schema caches; a value of 0 or less makes GetSchemaCache return
		/// null, which turns schema caching off.
		/// </summary>
		internal int schemaCacheDuration;

		/// <summary>
		/// Returns the timeout property as an integer. It falls back to 15 when the property is
		/// missing or when DortaRo.GetAsInt throws for any reason.
		/// </summary>
		public int GetTimeout()
		{
			int ret = 15;
			try
			{
				ret = DortaRo.GetAsInt(this.GetProperty("timeout"));
			}
			catch (Exception)
			{
			}
			return ret;
		}

		/// <summary>
		/// Returns the scale to use for decimal, double and float columns, limited by the column
		/// size. For example, size "10" and scale "12" give "9", while size "10" and scale "2" give
		/// "2". It returns null when either value is empty or the type is any other type, so those
		/// columns get no scale.
		/// </summary>
		private string AdjustScale(string size, string scale, string dataType)
		{
			if (scale != null && !scale.Equals("") && size != null && !size.Equals(""))
			{
				dataType = dataType.ToLower();
				if (dataType.Equals("decimal") || dataType.Equals("double") || dataType.Equals("float"))
				{
					try
					{
						int iscale = DortaRo.GetAsInt(scale);
						int isize = DortaRo.GetAsInt(size);
						// A scale larger than the precision cannot be represented, so it is
						// replaced by size minus one.
						if (iscale > isize)
						{
							return string.Concat((object)(isize - 1));
						}
						return scale ?? "";
					}
					catch (Exception)
					{
						// A non-numeric size or scale from a schema file ends here as a
						// connection-property error rather than as a parse exception.
						throw new RSBException("InvalidConnectionProperty", "The scale and size (precision) should be numeric. Please check your schema.");
					}
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// Works out the column size in two steps. First, a string column whose size is missing,
		/// zero or negative gets SchemaHelper.DefaultSize. Then, if maxprecision is set, decimal,
		/// double and float columns get that value as their size, whatever size they had. For
		/// example, maxprecision=18 turns a decimal size of "38" into "18".
		/// </summary>
		private string AdjustSize(string size, string dataType)
		{
			string retsize = size;
			try
			{
				int isize = 0;
				if (size != null && size.Length > 0)
				{
					// A non-numeric size makes int.Parse throw; the empty catch below then leaves
					// the size exactly as given.
					isize = int.Parse(retsize);
				}
				if (isize <= 0 && ReadModeOptions.su(dataType, "string"))
				{
					retsize = SchemaHelper.DefaultSize;
				}
			}
			catch (Exception)
			{
			}
			// The -1 sentinel makes this block run only once per connection. A valid but empty
			// property stores 0, which skips the override from then on.
			if (maxPrecision == -1)
			{
				string sMaxPrecision = this.GetProperty("maxprecision");
				maxPrecision = 0;
				if (sMaxPrecision != null && !sMaxPrecision.Equals(""))
				{
					try
					{
						maxPrecision = DortaRo.GetAsInt(sMaxPrecision);
					}
					catch (Exception)
					{
						throw new RSBException("InvalidConnectionProperty", "Incorrect value for the connection property Max Precision. It should be an integer. It was [" + sMaxPrecision + "].");
					}
				}
			}
			if (maxPrecision > 0)
			{
				dataType = dataType.ToLower();
				if (dataType.Equals("decimal") || dataType.Equals("double") || dataType.Equals("float"))
				{
					retsize = string.Concat((object)maxPrecision);
				}
			}
			return retsize;
		}

		/// <summary>
		/// Maps a data type to "string" when it appears in the comma-separated ignoretypes
		/// property, compared in lowercase. For example, ignoretypes="Decimal,Date" turns "decimal"
		/// into "string" and leaves "int" unchanged. The list is built on the first call and reused
		/// after that, so later changes to ignoretypes are not seen.
		/// </summary>
		private string ApplyIgnoredTypes(string dataType)
		{
			string retType = dataType;
			if (ignoredTypes == null)
			{
				ignoredTypes = new ItemList<string>();
				string sIgnoreCols = this.GetProperty("ignoretypes");
				if (sIgnoreCols != null && !sIgnoreCols.Equals(""))
				{
					sIgnoreCols = sIgnoreCols.ToLower();
					try
					{
						string[] ignoreCols = DataUtils.nn(sIgnoreCols, ",");
						for (int i = 0; i < ignoreCols.Length; i++)
						{
							ignoredTypes.Add(ignoreCols[i]);
						}
					}
					catch (Exception)
					{
						throw new RSBException("InvalidConnectionProperty", "Incorrect value for the connection property IgnoreTypes. It should be a comma separated string of types. It was [" + sIgnoreCols + "].");
					}
				}
			}
			if (ignoredTypes.ns() > 0)
			{
				if (ignoredTypes.Contains(dataType.ToLower()))
				{
					retType = "string";
				}
			}
			return retType;
		}

		/// <summary>
		/// Returns the shared schema cache for a connection signature, creating a new one when it
		/// is missing or expired. While still holding the lock, it also removes every other expired
		/// entry from the map. A duration of 0 or less returns null before any locking, which
		/// callers treat as caching turned off.
		/// </summary>
		private static ResultCache GetGlobalCache(string key, int duration)
		{
			if (duration <= 0)
			{
				return null;
			}
			// The key is lowercased so that signatures differing only in case map to the same
			// entry.
			string sURLKey = key.ToLower();
			ResultCache cache;
			lock (syncRoot)
			{
				cache = globalCaches.sj(sURLKey);
				if (cache == null || cache.IsExpired(duration))
				{
					cache = new ResultCache();
					globalCaches.sQ(sURLKey, cache);
				}
				foreach (string hostKey in globalCaches.ng())
				{
					if (globalCaches.sj(hostKey).IsExpired(duration))
					{
						globalCaches.sK(hostKey);
					}
				}
				return cache;
			}
		}

		/// <summary>
		/// Chooses where schema data is cached. With schemacachescope missing or set to "global"
		/// (in any case), the cache is shared process-wide through GetGlobalCache. Any other value
		/// uses this instance's own globalCache field, which is recreated when expired.
		/// </summary>
		private ResultCache GetSchemaCache(string key, int duration)
		{
			if (duration <= 0)
			{
				return null;
			}
			string schemaCacheScope = this.GetPropertyOrDefault(SchemaCacheScopeKey, "global");
			if ("global".Equals(schemaCacheScope.ToLower()))
			{
				return GetGlobalCache(key, duration);
			}
			if (globalCache == null || globalCache.IsExpired(duration))
			{
				globalCache = new ResultCache();
			}
			return globalCache;
		}

		/// <summary>
		/// Looks up the cached column list for a table. Referenced lists are kept in RowsByAlias
		/// and hierarchical lists in RowsByTable, both under the uppercased table name. It returns
		/// what SchemaHelper.CloneItems produces from the cached list, not the cached list itself,
		/// and returns null when caching is off or the table has no entry.
		/// </summary>
		private ItemList<MelmeTro.RSBItem> GetCachedColumns(string key, string tableName, nj.v columnType, int duration)
		{
			ItemList<MelmeTro.RSBItem> refCols = null;
			ResultCache cache = GetSchemaCache(key, duration);
			if (cache == null)
			{
				return null;
			}
			if (columnType == nj.v.Referenced)
			{
				refCols = cache.RowsByAlias.sj(tableName.ToUpper());
			}
			else
			{
				refCols = cache.RowsByTable.sj(tableName.ToUpper());
			}
			if (refCols != null)
			{
				refCols = SchemaHelper.CloneItems(refCols);
			}
			return refCols;
		}

		/// <summary>
		/// Reads a cached table or view entry by uppercased name, using a separate map for each
		/// kind and column-type pair: ItemsByTable or ItemsByAlias for tables, and ItemsByKey or
		/// ItemsByName for views. Other kinds, other column types, an empty name or caching turned
		/// off give null. A hit is copied into a new meta item, so the caller never gets the cached
		/// object itself.
		/// </summary>
		private MelmeTro.RSBItem GetCachedSchemaItem(string key, string name, nj.v columnType, SchemaObjectKind kind, int duration)
		{
			if (name == null || name.Length <= 0)
			{
				return null;
			}
			ResultCache cache = GetSchemaCache(key, duration);
			if (cache == null)
			{
				return null;
			}
			string sURLKey = name.ToUpper();
			MelmeTro.RSBItem refCol = null;
			if (kind == SchemaObjectKind.GETALLTABLES)
			{
				if (columnType == nj.v.Hierarchical)
				{
					refCol = cache.ItemsByTable.sj(sURLKey);
				}
				else if (columnType == nj.v.Referenced)
				{
					refCol = cache.ItemsByAlias.sj(sURLKey);
				}
			}
			else if (kind == SchemaObjectKind.GETALLVIEWS)
			{
				if (columnType == nj.v.Hierarchical)
				{
					refCol = cache.ItemsByKey.sj(sURLKey);
				}
				else if (columnType == nj.v.Referenced)
				{
					refCol = cache.ItemsByName.sj(sURLKey);
				}
			}
			MelmeTro.RSBItem retval;
			if (refCol != null)
			{
				retval = ItemHelper.CreateMetaItem();
				ValueCollector atts = ((ContextItem)refCol).sF().sy();
				((ContextItem)retval).sF().sH(atts);
			}
			else
			{
				retval = null;
			}
			return retval;
		}

		/// <summary>
		/// Stores a column list under the uppercased table name in the map chosen by column type.
		/// Empty lists, empty table names and non-positive durations are not cached, so a table
		/// that returned no columns is looked up again on the next call.
		/// </summary>
		private void CacheColumns(string key, string tableName, ItemList<MelmeTro.RSBItem> columns, nj.v columnType, int duration)
		{
			if (columns == null || columns.ns() == 0 || tableName == null || tableName.Length == 0 || duration <= 0)
			{
				return;
			}
			lock (syncRoot)
			{
				ResultCache cache = GetSchemaCache(key, duration);
				if (cache == null)
				{
					return;
				}
				if (columnType == nj.v.Referenced)
				{
					cache.RowsByAlias.sQ(tableName.ToUpper(), columns);
				}
				else
				{
					cache.RowsByTable.sQ(tableName.ToUpper(), columns);
				}
			}
		}

		/// <summary>
		/// Counterpart of GetCachedSchemaItem, using the same four maps. It locks the cache object
		/// itself rather than syncRoot.
		/// </summary>
		private void CacheSchemaItem(string key, string name, MelmeTro.RSBItem item, nj.v columnType, SchemaObjectKind kind, int duration)
		{
			if (item == null || name.Length == 0 || duration <= 0)
			{
				return;
			}
			ResultCache cache = GetSchemaCache(key, duration);
			if (cache == null)
			{
				return;
			}
			lock (cache)
			{
				string sURLKey = name.ToUpper();
				if (kind == SchemaObjectKind.GETALLTABLES)
				{
					if (columnType == nj.v.Hierarchical)
					{
						cache.ItemsByTable.sQ(sURLKey, item);
					}
					else if (columnType == nj.v.Referenced)
					{
						cache.ItemsByAlias.sQ(sURLKey, item);
					}
				}
				else if (kind == SchemaObjectKind.GETALLVIEWS)
				{
					if (columnType == nj.v.Hierarchical)
					{
						cache.ItemsByKey.sQ(sURLKey, item);
					}
					else if (columnType == nj.v.Referenced)
					{
						cache.ItemsByName.sQ(sURLKey, item);
					}
				}
			}
		}

		/// <summary>
		/// Sets the timeout.
		/// </summary>
		/// <param name="timeout">Timeout value</param>
		public void SetTimeout(int timeout)
		{
			// The timeout is kept as text in the properties lookup; GetTimeout converts it back.
			this.StoreProperty("timeout", string.Concat((object)timeout));
		}

		/// <summary>
		/// Returns the location property after resolving a leading "~" through ResolveAppPath, or
		/// "" when no location is set.
		/// </summary>
		public string GetLocation()
		{
			string retval = this.GetProperty("location");
			retval = this.ResolveAppPath(retval);
			return retval == null ? "" : retval;
		}

		/// <summary>
		/// Same "~" resolution as GetLocation, applied to the logfile property.
		/// </summary>
		public string GetLogFile()
		{
			string retval = this.GetProperty("logfile");
			retval = this.ResolveAppPath(retval);
			if (retval == null)
			{
				return "";
			}
			return retval;
		}

		public string GetPseudoColumns()
		{
			// GetProperty lowercases the name, so this finds a value stored under "pseudocolumns".
			string retval = this.GetProperty("PseudoColumns");
			return retval;
		}

		/// <summary>
		/// Maps a "~"-style path using the current web request through reflection, so no
		/// compile-time reference to System.Web is needed. It returns the path unchanged when the
		/// HttpContext type cannot be resolved. It returns null when there is no current context or
		/// no Server object, and when any step throws.
		/// </summary>
		private string MapApplicationPath(string path)
		{
			try
			{
				Assembly asm = Assembly.LoadWithPartialName("System.Web");
				byte[] pkt = asm.GetName().GetPublicKeyToken();
				StringBuilder hex = new StringBuilder();
				for (int i = 0; i < pkt.Length; i++)
				{
					hex.Append(pkt[i].ToString("x2"));
				}
				string classHack = "System.Web.HttpContext, System.Web, Version=" + Environment.Version.Major + "." + Environment.Version.Minor + ".0.0, Culture=neutral, PublicKeyToken=" + hex.ToString();
				Type hcContext = Type.GetType(classHack);
				if (hcContext == null)
				{
					return path;
				}
				PropertyInfo pc = hcContext.GetProperty("Current");
				object oContext = pc.GetValue(null, null);
				if (oContext == null)
				{
					return null;
				}
				Type tContext = oContext.GetType();
				if (tContext == null)
				{
					return null;
				}
				PropertyInfo p = tContext.GetProperty("Server");
				if (p == null)
				{
					return null;
				}
				Object server = p.GetValue(oContext, null);
				if (server == null)
				{
					return null;
				}
				tContext = server.GetType();
				MethodInfo m = tContext.GetMethod("MapPath");
				try
				{
					return m.Invoke(server, new object[] { path }) as string;
				}
				catch (Exception e)
				{
					// MethodInfo.Invoke wraps errors in a TargetInvocationException; rethrowing
					// the inner exception passes on the real error, although the outer catch then
					// turns it into null.
					if (null != e.InnerException)
					{
						throw e.InnerException;
					}
					else
						throw e;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Only paths that start with "~" are mapped. If mapping gives null, the original "~" path
		/// is kept rather than lost.
		/// </summary>
		private string ResolveAppPath(string path)
		{
			if (path != null && path.Length > 0)
			{
				if (path[0] == '~')
				{
					var mapped = MapApplicationPath(path);
					if (mapped != null)
						path = mapped;
				}
			}
			return path;
		}

		internal string GetDefaultLocation()
		{
			string outputfolder = this.GetLocation();
			if (outputfolder != null)
			{
				return outputfolder;
			}
			else
			{
				return Directory.GetCurrentDirectory();
			}
		}

		/// <summary>
		/// Tries several ways to find a file, in this order. The path is returned as is when
		/// DataUtils.ng or DataUtils.sw accepts it. Next comes a web application mapping, then a
		/// path joined to the current directory (returned when mustExist and DataUtils.sH accept
		/// it, or when DataUtils.sQ does). Last comes a path next to the executing assembly. Any
		/// exception gives null.
		/// </summary>
		internal string FindFilePath(string path, bool mustExist)
		{
			try
			{
				if (DataUtils.ng(path))
				{
					return path;
				}
				if (DataUtils.sw(path))
				{
					return path;
				}
				var rc = this.MapApplicationPath(path);
				if (rc != null)
					return rc;
				string s2 = DataUtils.sw(Directory.GetCurrentDirectory(), path);
				if (mustExist && DataUtils.sH(s2))
				{
					return s2;
				}
				if (DataUtils.sQ(s2))
				{
					return s2;
				}
				return Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString(), path);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Builds the cache database options. The storesuppercaseidentifiers,
		/// storeslowercaseidentifiers and enforceprimarykeys properties are applied first, and
		/// enforceprimarykeys falls back to the value AppConfig.dcn.t gives. After that, names in
		/// the comma-separated cacheoptions property can only switch flags on. For example,
		/// "AutoCommit, DropExisting" enables those two options, and unrecognized names are
		/// ignored.
		/// </summary>
		private Ln GetCacheOptions()
		{
			Ln Lh = new Ln();
			string t = this.GetStoreUppercase();
			if (t != null && t.Length > 0)
			{
				Lh.H(this.ParseBool(t));
			}
			t = this.GetStoreLowercase();
			if (t != null && t.Length > 0)
			{
				Lh.r(this.ParseBool(t));
			}
			t = this.GetEnforcePrimaryKeys();
			if (t != null && t.Length > 0)
			{
				Lh.C(this.ParseBool(t));
			}
			else
			{
				t = AppConfig.dcn.t("EnforcePrimaryKeys");
				if (t != null && t.Length > 0)
				{
					Lh.C(this.ParseBool(t));
				}
			}
			string sCacheOptions = properties.sj("cacheoptions");
			if (sCacheOptions != null && sCacheOptions.Length > 0)
			{
				// Whitespace is stripped before splitting, so "Auto Commit" and "AutoCommit ,
				// AlterSchema" still match option names.
				sCacheOptions = DataUtils.r(sCacheOptions, "\\s+", "");
				string[] sOptions = ReadModeOptions.sQ(sCacheOptions, ",");
				foreach (string option in sOptions)
				{
					if (ReadModeOptions.su(option, "AutoCommit"))
					{
						Lh.Q(true);
					}
					else if (ReadModeOptions.su(option, "AlterSchema"))
					{
						Lh.X(true);
					}
					else if (ReadModeOptions.su(option, "WithTruncate"))
					{
						Lh.I(true);
					}
					else if (ReadModeOptions.su(option, "DropExisting"))
					{
						Lh.u(true);
					}
					else if (ReadModeOptions.su(option, "EnforcePrimaryKeys"))
					{
						Lh.C(true);
					}
					else if (ReadModeOptions.su(option, "ReplaceInvalidDatesWithNull"))
					{
						Lh.w(true);
					}
					else if (ReadModeOptions.su(option, "StoresUppercaseIdentifiers"))
					{
						Lh.H(true);
					}
					else if (ReadModeOptions.su(option, "StoresLowercaseIdentifiers"))
					{
						Lh.r(true);
					}
					else if (ReadModeOptions.su(option, "ContinueOnError"))
					{
						Lh.B(true);
					}
				}
			}
			return Lh;
		}

		public void SetLocation(string location)
		{
			this.StoreProperty("Location", location);
		}

		public void SetProperty(string name, string value)
		{
			this.StoreProperty(name, value);
		}

		/// <summary>
		/// Normalizes every name to lowercase with all whitespace removed, so "Cache Location" and
		/// "cachelocation" are the same key. A null value is ignored: it neither stores nor removes
		/// anything.
		/// </summary>
		public void StoreProperty(string name, string value)
		{
			string key = name.ToLower();
			key = DataUtils.r(key, "\\s+", "");
			if (properties == null)
			{
				properties = new Lookup<string, string>();
			}
			if (value != null)
			{
				properties.sQ(key, value);
			}
		}

		/// <summary>
		/// Only lowercases the name, so a name given here must already be free of whitespace to
		/// match a key stored by StoreProperty.
		/// </summary>
		public string GetProperty(string name)
		{
			string ret = properties.sj(name.ToLower());
			return ret;
		}

		/// <summary>
		/// Expands the "other" and "applicationsettings" properties into separate properties, in
		/// that order, and each entry goes through StoreProperty normalization.
		/// </summary>
		public void LoadDefaultSettings()
		{
			if (properties.ContainsKey("other"))
			{
				LoadSettingsString(properties.sj("other"));
			}
			if (properties.ContainsKey("applicationsettings"))
			{
				LoadSettingsString(properties.sj("applicationsettings"));
			}
		}

		/// <summary>
		/// Parses a settings string through ValueConverter.V and stores every key and value it
		/// yields as an ordinary property.
		/// </summary>
		public void LoadSettingsString(string settings)
		{
			ValueCollector a = ValueConverter.V(settings);
			ObjectEnumerator e = a.sz();
			while (e.HasNext())
			{
				string @object = (string)e.Next();
				this.StoreProperty(@object, (string)a.sj(@object));
			}
		}

		/// <summary>
		/// Reads extra settings from the file named by the runtimesettings property and applies
		/// them as properties. A missing property does nothing, and a missing file throws. Each
		/// line of the file becomes one setting, so "a=1\r\nb=2" is parsed as "a=1;b=2".
		/// </summary>
		public void LoadRuntimeSettings()
		{
			string fileName = properties.sj("runtimesettings");
			if (fileName == null || fileName.Length <= 0)
			{
				return;
			}
			FileEntry file = new FileEntry(fileName);
			if (!file.Exists())
			{
				throw new Exception("Loading runtime settings failed. The file specified does not exist. File: " + fileName + ".");
			}
			string r = DataUtils.sM(fileName);
			int i;
			// i moves forward to the first non-whitespace character and j moves backward to the
			// last one. This drops blank lines at the ends, which would otherwise turn into empty
			// ";" entries.
			for (i = 0; i < r.Length; i++)
			{
				char r1 = r[i];
				if (!char.IsWhiteSpace(r1))
				{
					break;
				}
			}
			int j;
			for (j = r.Length - 1; j > i; j--)
			{
				char r1 = r[j];
				if (!char.IsWhiteSpace(r1))
				{
					break;
				}
			}
			r = ReadModeOptions.M(r, i, j + 1).Replace("\r\n", "\n").Replace("\n", ";");
			ValueCollector val = ValueConverter.V(r);
			ObjectEnumerator e = val.sz();
			while (e.HasNext())
			{
				string @object = (string)e.Next();
				this.SetProperty(@object, (string)val.sj(@object));
			}
		}

		/// <summary>
		/// Fills in defaults from the input items of the connect script, but only when
		/// AppConfig.dcn.n("HasDynamicProperty") is true. A key already present is left alone, so
		/// values set explicitly or from settings files win. A missing info:default is stored as
		/// "".
		/// </summary>
		public void LoadDynamicProperties()
		{
			if (!AppConfig.dcn.n("HasDynamicProperty"))
			{
				return;
			}
			ItemList<RSBItem> props = this.GetInputItems();
			foreach (RSBItem prop in props)
			{
				String key = prop.GetAttr("info:name");
				if (key == null)
				{
					continue;
				}
				key = DataUtils.r(key.ToLower(), "\\s+", "");
				if (!properties.ContainsKey(key))
				{
					var val = prop.GetAttr("info:default");
					properties.sQ(key, val == null ? "" : val);
				}
			}
		}

		/// <summary>
		/// Returns the items of the connect script whose info:type matches "input". The script must
		/// exist in the location folder or as an embedded table; otherwise the list is empty.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetInputItems()
		{
			var retval = new ItemList<MelmeTro.RSBItem>();
			string connectFile = SchemaHelper.ConnectProcedure + "." + SchemaHelper.RsdExtension;
			if (DataUtils.sH(DataUtils.sw(this.GetLocation(), connectFile)) || SchemaHelper.TableExists(connectFile.ToUpper()))
			{
				ItemList<MelmeTro.RSBItem> data = GetSchemaItems(SchemaHelper.ConnectProcedure, true);
				foreach (MelmeTro.RSBItem item in data)
				{
					string type = item.GetAttr("info:type");
					if (type != null && ReadModeOptions.su(type, "input"))
					{
						retval.Add(item);
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// An empty or missing cacheprovider falls back to DefaultProvider.
		/// </summary>
		public string GetCacheProvider()
		{
			string sProviderType = null;
			sProviderType = this.GetProperty("cacheprovider");
			if (sProviderType != null && sProviderType.Length > 0)
			{
				return sProviderType;
			}
			else
			{
				return DefaultProvider;
			}
		}

		/// <summary>
		/// Returns the cache connection string. An explicit cacheconnection is returned as is. For
		/// the default provider without one, a string is built from cachelocation, and a directory
		/// gets cacheFileName appended. For example, an existing folder C:\data gives "data
		/// source=file:C:\data\cache.db". With no cachelocation, a generated file path is stored
		/// back as cachelocation, so later calls reuse it.
		/// </summary>
		public string GetCacheConnection()
		{
			string cs = this.GetProperty("cacheconnection");
			if (DataUtils.ng(cs) && (this.GetCacheProvider()).ToLower().Equals(DefaultProvider.ToLower()))
			{
				cs = this.GetCacheLocation();
				if (DataUtils.ng(cs))
				{
					cacheLocationGenerated = true;
					cs = this.GetCacheFilePath();
					this.StoreProperty("cachelocation", cs);
				}
				if (Directory.Exists(cs))
				{
					cs = cs + "\\" + cacheFileName;
				}
				cs = "data source=file:" + cs;
			}
			return cs;
		}

		/// <summary>
		/// An empty location passes. Otherwise it throws when DataUtils.sH rejects what
		/// DataUtils.sI derives from the location.
		/// </summary>
		private void ValidateLocation()
		{
			string sLocation = this.GetLocation();
			if (DataUtils.ng(sLocation))
			{
				return;
			}
			string theFolder = DataUtils.sI(sLocation);
			if (!DataUtils.sH(theFolder))
			{
				throw new Exception("The file or the folder provided in the connection string does not exist. Location = " + sLocation);
			}
		}

		/// <summary>
		/// Chooses the cache file. When a folder can be derived from the location, the result is
		/// cacheFileName inside it and nothing more is checked. Otherwise the file name comes from
		/// the executing assembly's name plus ".db" ("cache.db" if that fails), and the folder is
		/// chosen by the writability test below. ValidateLocation runs first, so an invalid
		/// location throws here.
		/// </summary>
		internal string GetCacheFilePath()
		{
			this.ValidateLocation();
			string cacheFile = "";
			string rsdfolder = this.GetLocation();
			var theFolder = DataUtils.sI(rsdfolder);
			string aFolder = this.FindFilePath(this.GetLocation(),false);
			if (!DataUtils.ng(theFolder))
			{
				return DataUtils.sw(theFolder, cacheFileName);
			}
			else if (!DataUtils.ng(aFolder))
			{
				DataUtils.sw(aFolder, cacheFileName);
			}
			string fname = "cache.db";
			bool directoryExists = false;
			bool existed = false;
			FileStream f = null;

			try
			{
				Assembly asm = Assembly.GetExecutingAssembly();
				fname = asm.GetName().Name + ".db";
				// Checks that the folder beside a non-GAC assembly is writable by creating the
				// file and then deleting a file it created. If the check fails, the per-user application data
				// folder is used. The method returns "" if that folder cannot be created.
				if (!asm.GlobalAssemblyCache)
				{
					cacheFile = this.FindFilePath(fname, true);
					existed = File.Exists(cacheFile);
					f = File.Open(cacheFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
					directoryExists = true;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (f != null)
				{
					f.Close();
					try
					{
						// Only a file this probe created is removed; an existing cache file of the
						// same name is left intact.
						if (!existed)
							File.Delete(cacheFile);
					}
					catch
					{
					}
				}
			}
			if (!directoryExists)
			{
				try
				{
					var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelmeTro");
					cacheFile = Path.Combine(folder, fname);
					if (!Directory.Exists(folder))
						Directory.CreateDirectory(folder);
				}
				catch (Exception)
				{
					cacheFile = "";
				}
			}
			return cacheFile;
		}

		public string GetCacheLocation()
		{
			string retval = this.GetProperty("cachelocation");
			retval = this.ResolveAppPath(retval);
			string ret = retval;
			return ret;
		}

		/// <summary>
		/// Any conversion failure from DortaRo.GetAsBool, including a null or empty value, gives
		/// false.
		/// </summary>
		private bool ParseBool(string value)
		{
			bool metaData = false;
			try
			{
				metaData = DortaRo.GetAsBool(value);
			}
			catch (Exception)
			{
			}
			return metaData;
		}

		/// <summary>
		/// Reads the cachemetadata property directly; a missing or empty value disables metadata
		/// caching.
		/// </summary>
		public bool IsCacheMetadataEnabled()
		{
			string md = properties.sj(CacheMetadataKey);
			if (md != null && md.Length > 0)
			{
				return this.ParseBool(md);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Unlike most flags, this one defaults to true when the property is absent.
		/// </summary>
		public bool IsMultipleSyncsEnabled()
		{
			string md = this.GetProperty(EnableMultipleSyncsKey);
			bool cs = true;
			if (md != null && md.Length > 0)
			{
				cs = this.ParseBool(md);
			}
			bool ret = cs;
			return ret;
		}

		public string GetStoreUppercase()
		{
			string retval = properties.sj(StoreUppercaseKey);
			return retval;
		}

		public string GetStoreLowercase()
		{
			string retval = properties.sj(StoreLowercaseKey);
			return retval;
		}

		public string GetEnforcePrimaryKeys()
		{
			string retval = properties.sj(EnforcePrimaryKeysKey);
			return retval;
		}

		/// <summary>
		/// Missing or unparseable values count as online.
		/// </summary>
		public bool IsOffline()
		{
			bool offline = this.ParseBool(this.GetProperty("offline"));
			return offline;
		}

		/// <summary>
		/// Returns the hierarchical columns of the table through GetColumns, so the schema cache is
		/// used and an empty result throws.
		/// </summary>
		internal ItemList<MelmeTro.RSBItem> GetInputItemsByName(string tableName)
		{
		   var ret = this.GetColumns(tableName);
		   return ret;
		}

		/// <summary>
		/// Defaults to 1. An RSBException from reading the value also gives 1, but other exceptions
		/// propagate.
		/// </summary>
		public int GetVerbosity()
		{
			int verbosity = 1;
			try
			{
				string verbosityValue = this.GetProperty("verbosity");
				if (verbosityValue != null && !verbosityValue.Equals(""))
				{
					verbosity = DataUtils.sP(this.GetProperty("verbosity"), 1);
				}
			}
			catch (RSBException)
			{
				verbosity = 1;
			}
			return verbosity;
		}

		/// <summary>
		/// Sets every field to its initial state; maxPrecision and queryCacheSize start at -1 as
		/// "not read" markers, and schemaCacheDuration starts at 3600. Nothing is opened here;
		/// InitializeCache does that.
		/// </summary>
		public CacheConnection() 
		{
			primaryCache = null;
			secondaryCache = null;
			metadataCache = null;
			tempDatabase = null;
			mt = null;
			queryResultCache = null;
			cacheFileName = "cache.db";
			currentPage = null;
			queryProcessor = null;
			isOpen = false;
			openCount = 0;
			tracingEnabled = false;
			cacheLocationGenerated = false;
			lastInfoItem = null;
			connectionSignature = "";
			pendingResult = null;
			properties = new Lookup<string, string>();
			cachedItems = null;
			globalCache = new ResultCache();
			cachedItemsKey = null;
			maxCacheItems = -1;
			hasMoreResults = false;
			transactionId = "";
			engineName = null;
			ignoredTypes = null;
			maxPrecision = -1;
			engineFolder = null;
			formulaColumns = new Lookup<string, FormulaDefinition>();
			constantColumns = new Lookup<string, ConstantExpression>();
			identityQuery = null;
			emptyValueMode = sa.re;
			nullValueMode = sa.rd;
			cacheKey = st.a();
			oauthHandler = null;
			hasQueryFilter = false;
			queryCacheSize = -1;
			schemaCacheDuration = 3600;
		}

		/// <summary>
		/// Same initial state as the parameterless constructor, then stores the location and builds
		/// the script engine and cache writer at once. InitializeCache rebuilds both through
		/// InitializeCacheFolder.
		/// </summary>
		public CacheConnection(string location, string engineName, string engineFolder) 
		{
			primaryCache = null;
			secondaryCache = null;
			metadataCache = null;
			tempDatabase = null;
			mt = null;
			queryResultCache = null;
			cacheFileName = "cache.db";
			currentPage = null;
			queryProcessor = null;
			isOpen = false;
			openCount = 0;
			tracingEnabled = false;
			cacheLocationGenerated = false;
			lastInfoItem = null;
			connectionSignature = "";
			pendingResult = null;
			properties = new Lookup<string, string>();
			cachedItems = null;
			globalCache = new ResultCache();
			cachedItemsKey = null;
			maxCacheItems = -1;
			hasMoreResults = false;
			transactionId = "";
			this.engineName = null;
			ignoredTypes = null;
			maxPrecision = -1;
			this.engineFolder = null;
			formulaColumns = new Lookup<string, FormulaDefinition>();
			constantColumns = new Lookup<string, ConstantExpression>();
			identityQuery = null;
			emptyValueMode = sa.re;
			nullValueMode = sa.rd;
			cacheKey = st.a();
			oauthHandler = null;
			hasQueryFilter = false;
			queryCacheSize = -1;
			schemaCacheDuration = 3600;
			this.engineName = engineName;
			this.engineFolder = engineFolder;
			this.SetLocation(location);
			rsbConnection = new LogFormats((string)null, engineFolder);
			// A named engine is used only when both the name and the folder are given; otherwise
			// the writer runs through rsbConnection.
			if (engineName != null && engineFolder != null)
			{
				cacheWriter = new EngineProxy(engineName, engineFolder);
			}
			else
			{
				cacheWriter = new EngineProxy(rsbConnection);
			}
		}

		/// <summary>
		/// Uses the connection's pseudocolumns property as the column filter.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetItems(string tableName)
		{
			var result = this.GetItemsForTable(tableName, this.GetPseudoColumns());
			return result;
		}

		/// <summary>
		/// Runs the table's .rsd script in info mode and turns the returned attribute items into
		/// column items.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetItemsForTable(string tableName, string connCols)
		{
			var allData = GetSchemaItems(tableName, true);
			var retval = BuildColumnItems(tableName, allData, connCols);
			return retval;
		}

		/// <summary>
		/// Turns info items from a schema script into column items. OUTPUT and DATA items are
		/// always kept. INPUT items are kept only when SchemaHelper.HasUnmatchedColumn is true for
		/// the filter built from connCols, and other types are dropped. Ordinals count only the
		/// kept columns. For example, if the second item is skipped, the third item gets ordinal 1.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> BuildColumnItems(String tableName, ItemList<MelmeTro.RSBItem> refSchema, string connCols)
		{
			ItemList<ColumnSpec> colMap = SchemaHelper.FilterColumns(connCols, tableName);
			ItemList<MelmeTro.RSBItem> retval = new ItemList<MelmeTro.RSBItem>();
			int c = 0;
			for (int i = 0; i < refSchema.ns(); i++)
			{
				string fInputparm = "false";
				MelmeTro.RSBItem data = refSchema.sj(i);
				String sType = data.GetAttr("info:type").ToUpper();
				if (!sType.Equals("OUTPUT") && !sType.Equals("DATA"))
				{
					if (!sType.Equals("INPUT") || !SchemaHelper.HasUnmatchedColumn(colMap, data))
					{
						continue;
					}
				}
				String cName = data.GetAttr("info:name");
				// Wildcard column names are kept only when the filter is exactly "*=*", as
				// GetInputColumns passes.
				if (cName.Contains("*"))
				{
					if (!"*=*".Equals(connCols))
					{
						continue;
					}
				}
				// A trailing "#" marks a list input. For example, "ids#" becomes column "ids" with
				// islist="true".
				if (cName.EndsWith("#"))
				{
					cName = ReadModeOptions.M(cName, 0, cName.Length - 1);
					fInputparm = "true";
				}
				string cOrigType = data.GetAttr("info:datatype");
				if (cOrigType == null || cOrigType.Equals(""))
				{
					cOrigType = "string";
				}
				cOrigType = this.ApplyIgnoredTypes(cOrigType);
				bool fCol = DataUtils.sy(data.GetAttr("info:iskey"), false);
				bool fRO = DataUtils.sy(data.GetAttr("info:isreadonly"), false);
				String sNullable = data.GetAttr("info:isnullable");
				String sDesc = data.GetAttr("info:description");
				if (sDesc == null || sDesc.Length <= 0)
				{
					sDesc = cName;
				}
				String sProps = data.GetAttr("info:properties");
				String sSize = data.GetAttr("info:columnsize");
				// Size is adjusted before scale because AdjustScale caps the scale by the adjusted
				// size. For example, with maxprecision=10 a decimal column with size 38 and scale
				// 12 becomes size "10" and scale "9".
				sSize = this.AdjustSize(sSize, cOrigType);
				String sScale = data.GetAttr("info:scale");
				sScale = this.AdjustScale(sSize, sScale, cOrigType);
				MelmeTro.RSBItem newRsBItem = SchemaHelper.CreateColumnItem(tableName, cName, sSize, c++, cOrigType, fCol, fRO, sNullable, sDesc, sProps, sScale);
				newRsBItem.SetAttr("islist", fInputparm);
				newRsBItem.SetAttr("info:type", sType);
				String sOther = data.GetAttr("info:other");
				if (sOther != null)
				{
					newRsBItem.SetAttr("other", sOther);
				}
				String sAlias = data.GetAttr("info:alias");
				if (sAlias != null)
				{
					newRsBItem.SetAttr("alias", sAlias);
				}
				String sRequired = data.GetAttr("info:required");
				if (sRequired != null)
				{
					newRsBItem.SetAttr("info:required", sRequired);
				}
				String sRef = data.GetAttr("info:reference");
				if (sRef != null)
				{
					newRsBItem.SetAttr("reference", sRef);
				}
				// Every attribute in the "other:" namespace is copied under its full name.
				var other = data.ListAttrs("other:*");
				for (int k = 0; k < other.Length; k++)
				{
					newRsBItem.SetAttr(other[k], data.GetAttr(other[k]));
				}

				retval.Add(newRsBItem);
			}
			return retval;
		}

		public ItemList<MelmeTro.RSBItem> GetOutputItems()
		{
			ItemList<MelmeTro.RSBItem> retval = ListSchemaObjects(SchemaObjectKind.GETALLPROCEDURES);
			return retval;
		}

		public ItemList<MelmeTro.RSBItem> GetSchemaItems(string tableName, bool isRsd)
		{
			ValueCollector p = new ValueCollector();
			p.sQ("@info", "1");
			string filePath = this.GetSchemaFilePath(tableName, isRsd);
			ItemList<MelmeTro.RSBItem> retval = ItemHelper.ToItemList(this.Execute(filePath, p, 1, ExecutionMode.Info));
			return retval;
		}

		/// <summary>
		/// Same as GetSchemaItems, but runs the given path directly instead of building one from a
		/// table name.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetSchemaItemsByTable(string path)
		{
			ValueCollector p = new ValueCollector();
			p.sQ("@info", "1");
			ItemList<MelmeTro.RSBItem> retval = ItemHelper.ToItemList(this.Execute(path, p, 1, ExecutionMode.Info));
			return retval;
		}

		/// <summary>
		/// Chooses which script describes a table and reports the choice through usesDataTable[0],
		/// so the array must have at least one element. The table's own script path is used when
		/// its .rsd exists as a file or embedded table, when isRsd is false, or when
		/// SchemaHelper.HasRsdMetadata is false for the location. Otherwise the shared data system
		/// table script is used.
		/// </summary>
		public string ResolveSchemaPath(string tableName, bool isRsd, bool[] usesDataTable)
		{
			string cName = tableName + "." + SchemaHelper.RsdExtension;
			string fullPath = DataUtils.sw(this.GetLocation(), cName);
			var def_set = new FileEntry(fullPath).Exists() || SchemaHelper.TableExists(cName);
			if (def_set || !isRsd || !SchemaHelper.HasRsdMetadata(this.GetLocation()))
			{
				usesDataTable[0] = false;
				string filePath = this.GetSchemaFilePath(tableName, isRsd);
				return filePath;
			}
			else
			{
				usesDataTable[0] = true;
				return DataUtils.sw(this.GetLocation(), SchemaHelper.DataSysTable + "." + SchemaHelper.RsdExtension);
			}
		}

		/// <summary>
		/// Rebuilds the formula and constant maps from the select list of the given command, with
		/// names uppercased. Call this before GetFormula or GetConstant for that command, because
		/// the maps belong to the connection and are cleared here.
		/// </summary>
		public void PrepareQueryColumns(QueryCommand command)
		{
			formulaColumns.Clear();
			constantColumns.Clear();
			ItemList<QueryExpression> cols = null;
			if (command.w() != null)
			{
				cols = command.w().aca;
			}
			else if (command.P() != null && command.P().acq != null)
			{
				cols = command.P().acq.aca;
			}
			if (cols != null)
			{
				foreach (QueryExpression col in cols)
				{
					if (col is FunctionExpression)
					{
						formulaColumns.sQ((col.n).ToUpper(), FormulaDefinition.L((FunctionExpression)col, identityQuery));
					}
					else if (col.g == ExpressionKind.QUERYTIMECOLUMN)
					{
						constantColumns.sQ((col.n).ToUpper(), col.act);
					}
				}
			}
		}

		public FormulaDefinition GetFormula(string columnName)
		{
			string forLowerCase = columnName.ToUpper();
			if (formulaColumns.ContainsKey(forLowerCase))
			{
				return formulaColumns.sj(forLowerCase);
			}
			else
			{
				return null;
			}
		}

		public ConstantExpression GetConstant(string columnName)
		{
			string tblLowerCase = columnName.ToUpper();
			if (constantColumns.ContainsKey(tblLowerCase))
			{
				return constantColumns.sj(tblLowerCase);
			}
			else
			{
				return null;
			}
		}

		public string GetSchemaFilePath(string tableName, bool isRsd)
		{
			string rsdName;
			// A name that already has an extension is used unchanged. For example,
			// "cache_begin.rsb" stays as is, while "Orders" becomes "Orders.rsd" or "Orders.rsb".
			if (tableName.IndexOf('.') >= 0)
			{
				rsdName = CombinePath(this.GetLocation(), tableName);
			}
			else
			{
				rsdName = CombinePath(this.GetLocation(), tableName) + (isRsd ? ".rsd" : ".rsb");
			}
			return rsdName;
		}

		/// <summary>
		/// Combines a location with a file name.
		/// </summary>
		/// <param name="location">Name of the folder or file or url</param>
		public static string CombinePath(string location, string fileName)
		{
			// Trims a trailing "/" and then a trailing "db.torratia" from the location before joining.
			// A file name that starts with "/" is appended directly, so "C:/x/" with "a.rsd" gives
			// "C:/x/a.rsd", and "C:/x" with "/a.rsd" also gives "C:/x/a.rsd". An empty location
			// returns the file name unchanged.
			if (location.EndsWith("/"))
			{
				location = ReadModeOptions.M(location, 0, location.Length - 1);
			}
			if (location.EndsWith("db.torratia"))
			{
				location = ReadModeOptions.M(location, 0, location.Length - "db.torratia".Length);
			}
			string retval;
			if (fileName.StartsWith("/"))
			{
				retval = location + fileName;
			}
			else if (!DataUtils.ng(location))
			{
				retval = location + "/" + fileName;
			}
			else
			{
				retval = fileName;
			}
			return retval;
		}

		/// <summary>
		/// Looks for .dll files in the location folder and then in its "bin" subfolder, and passes
		/// the first folder where DataUtils.sB finds any to the script engine. Any error leaves the
		/// folder null. The engine and cache writer are then rebuilt from this result.
		/// </summary>
		internal void InitializeCacheFolder()
		{
			string rsdfolder = null;
			try
			{
				string folder = DataUtils.sI(this.GetLocation());
				if (!DataUtils.ng(folder))
				{
					string binFolder = DataUtils.sw(folder, "bin");
					if (DataUtils.sB(folder, "*.dll").Length != 0)
					{
						rsdfolder = folder;
					}
					else if (DataUtils.sQ(binFolder) && DataUtils.sB(binFolder, "*.dll").Length != 0)
					{
						rsdfolder = binFolder;
					}
				}
			}
			catch (Exception)
			{
			}
			rsbConnection = new LogFormats((string)null, rsdfolder);
			if (engineName != null && engineFolder != null)
			{
				cacheWriter = new EngineProxy(engineName, engineFolder);
			}
			else
			{
				cacheWriter = new EngineProxy(rsbConnection);
			}
		}

		/// <summary>
		/// Handles the Timeout and FlatProcedureResults settings. When setting.sy() is true, the
		/// current value is returned as text; otherwise the value from setting is stored and "" is
		/// returned. FlatProcedureResults reads and writes the tracing flag. Any other setting name
		/// returns "" and changes nothing.
		/// </summary>
		internal string ResolveSpecialValue(rK setting)
		{
			string result;
			if (setting.sM("Timeout"))
			{
				if (setting.sy())
				{
					result = DataUtils.sD(this.GetTimeout()) ;
				}
				else
				{
					this.SetTimeout(setting.nE());
					result = "" ;
				}
			}
			else if (setting.sM("FlatProcedureResults"))
			{
				if (setting.sy())
				{
					result = this.IsTracing() ? "True" : "False" ;
				}
				else
				{
					this.SetTracing(setting.nn());
					result = "" ;
				}
			}
			else
			{
				result = "" ;
			}
			return result;
		}

		/// <summary>
		/// Calls the cache_begin.rsb script with the table name, a truncate flag and indexed
		/// colName and colType attributes for each schema column. It does nothing unless
		/// enablecacheevents is true and the script exists.
		/// </summary>
		public void WriteCacheBegin(string tableName, TableSchema schema, bool truncate)
		{
			if (!this.IsCacheEventsEnabled())
			{
				return;
			}
			// The transaction id is a local timestamp at one-second resolution. It is set even
			// when the script is missing, so later insert and delete events still carry it.
			transactionId = DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
			string filePath = this.GetSchemaFilePath("cache_begin.rsb", false);
			if (!DataUtils.sH(filePath))
			{
				return;
			}
			MelmeTro.RSBItem data = cacheWriter.CreateItem();
			data.SetAttr("tableName", tableName);
			data.SetAttr("transactionid", transactionId);
			data.SetAttr("truncate", truncate ? "true" : "false");
			for (int i = 0; i < schema.columns.ns(); i++)
			{
				ColumnInfo2 column = schema.columns.sj(i);
				data.SetAttr("colName", column.GetDisplayName(), i);
				data.SetAttr("colType", column.GetDataType(), i);
			}
			cacheWriter.SetInput(data);
			cacheWriter.Call(filePath);
		}

		public void WriteCacheEnd(string tableName, bool success)
		{
			if (!this.IsCacheEventsEnabled())
			{
				return;
			}
			string filePath = this.GetSchemaFilePath("cache_end.rsb", false);
			if (!DataUtils.sH(filePath))
			{
				return;
			}
			MelmeTro.RSBItem data = cacheWriter.CreateItem();
			data.SetAttr("tableName", tableName);
			data.SetAttr("transactionid", transactionId);
			data.SetAttr("state", success ? "success" : "fail");
			transactionId = "";
			cacheWriter.SetInput(data);
			cacheWriter.Call(filePath);
		}

		/// <summary>
		/// Sends one row to cache_insert.rsb as indexed attributes. A null value becomes an empty
		/// colValue with colIsNull "True", which keeps it apart from an empty string ("False").
		/// </summary>
		public void GetItemsForQuery(string tableName, L row)
		{
			if (!this.IsCacheEventsEnabled())
			{
				return;
			}
			string filePath = this.GetSchemaFilePath("cache_insert.rsb", false);
			if (!DataUtils.sH(filePath))
			{
				return;
			}
			MelmeTro.RSBItem data = cacheWriter.CreateItem();
			data.SetAttr("tableName", tableName);
			data.SetAttr("transactionid", transactionId);
			DataTable schemaTable = row.n();
			for (int i = 0; i < schemaTable.Rows.Count; i++)
			{
				DataRow schemaRow = schemaTable.Rows[i];
				data.SetAttr("colName", schemaRow[SchemaHelper.ColumnNameAttr] as string, i);
				data.SetAttr("colType", ValueConverter.t(schemaRow[SchemaHelper.SystemDataTypeAttr] as Type), i);
				object val = row.g(i);
				data.SetAttr("colValue", string.Concat(val), i);
				data.SetAttr("colIsNull", string.Concat((object)(val == null)), i);
			}
			cacheWriter.SetInput(data);
			cacheWriter.Call(filePath);
		}

		/// <summary>
		/// Like the insert event, but a null value is sent as "" and no null flag is sent.
		/// </summary>
		public void WriteCacheDelete(string tableName, L row)
		{
			if (!this.IsCacheEventsEnabled())
			{
				return;
			}
			string filePath = this.GetSchemaFilePath("cache_delete.rsb", false);
			if (!DataUtils.sH(filePath))
			{
				return;
			}
			MelmeTro.RSBItem data = cacheWriter.CreateItem();
			data.SetAttr("tableName", tableName);
			data.SetAttr("transactionid", transactionId);
			for (int i = 0; i < row.n().Rows.Count; i++)
			{
				DataRow schemaRow = row.n().Rows[i];
				data.SetAttr("colName", schemaRow["ColumnName"].ToString(), i);
				data.SetAttr("colType", ValueConverter.t((Type)schemaRow["SystemDataType"]), i);
				object val = row.g(i);
				data.SetAttr("colValue", val == null ? "" : val.ToString(), i);
			}
			cacheWriter.SetInput(data);
			cacheWriter.Call(filePath);
		}

		/// <summary>
		/// Unlike the other event writers, this one runs without checking enablecacheevents, and it
		/// resets the writer first. Type codes map to 1 info, 2 error, 3 statement and 4 warning;
		/// any other code sends no type attribute.
		/// </summary>
		public void WriteCacheInfo(int type, string description)
		{
			cacheWriter.Reset();
			string filePath = this.GetSchemaFilePath("cache_info.rsb", false);
			if (!DataUtils.sH(filePath))
			{
				return;
			}
			MelmeTro.RSBItem data = cacheWriter.CreateItem();
			data.SetAttr("transactionId", transactionId);
			switch (type)
			{
				case 1:
				data.SetAttr("type", "info");
				break;
				case 2:
				data.SetAttr("type", "error");
				break;
				case 4:
				data.SetAttr("type", "warning");
				break;
				case 3:
				data.SetAttr("type", "statement");
				break;
			}
			data.SetAttr("description", description);
			cacheWriter.SetInput(data);
			cacheWriter.Call(filePath);
		}

		public void DisposeCache()
		{
			if (rsbConnection != null)
			{
				rsbConnection.Dispose();
			}
		}

		/// <summary>
		/// Compares the extension in lowercase, so "Orders.RSD" counts as a design file.
		/// </summary>
		protected  internal bool IsDesignFile(string fileName)
		{
			bool retval = this.GetLowerExtension(fileName).Equals(".rsd");
			return retval;
		}

		public ItemList<MelmeTro.RSBItem> GetViews(string pattern)
		{
			var retval = this.GetSchemaObjects(SchemaObjectKind.GETALLVIEWS, pattern, false);
			return retval;
		}

		public ItemList<MelmeTro.RSBItem> GetTables(string pattern)
		{
			var retval = this.GetSchemaObjects(SchemaObjectKind.GETALLTABLES, pattern, false);
			return retval;
		}

		/// <summary>
		/// Returns at once when mt is set. Otherwise it runs the connect script with method 0 in
		/// Connect mode, which passes every property as a parameter. It throws when there is no
		/// connect script.
		/// </summary>
		public void TestConnection()
		{
			if (mt != null)
			{
				return;
			}
			string connectFile = SchemaHelper.ConnectProcedure + "." + SchemaHelper.RsdExtension;
			if (DataUtils.sH(DataUtils.sw(this.GetLocation(), connectFile)) || SchemaHelper.TableExists(connectFile.ToUpper()))
			{
				string filePath = DataUtils.sw(this.GetLocation(), connectFile);
				this.Execute(filePath, null, 0, ExecutionMode.Connect);
			}
			else
			{
				throw new Exception("This provider does not support testing connections.");
			}
		}


		private string GetLowerExtension(string fileName)
		{
			string fExt = null;
			fExt = this.GetExtension(fileName);
			return fExt != null ? fExt.ToLower() : fExt;
		}

		/// <summary>
		/// Returns the text from the last dot to the end, dot included: "a.b.rsd" gives ".rsd". A
		/// name without a dot gives "", and null gives null.
		/// </summary>
		private string GetExtension(string fileName)
		{
			if (fileName == null)
			{
				return null;
			}
			int i = fileName.LastIndexOf(".");
			if (i == -1)
			{
				return "";
			}
			return ReadModeOptions.M(fileName, i, fileName.Length);
		}

		/// <summary>
		/// Any error from parsing enablecacheevents counts as disabled, so a bad value silently
		/// turns cache events off.
		/// </summary>
		private bool IsCacheEventsEnabled()
		{
			bool result = false;
			try
			{
				result = this.GetBoolProperty(EnableCacheEventsKey, false);
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Missing or empty values give the default; any other text goes to DortaRo.GetAsBool,
		/// whose exceptions propagate.
		/// </summary>
		private bool GetBoolProperty(string name, bool defaultValue)
		{
			string value = properties.sj(name.ToLower());
			bool state = value == null || value.Length <= 0 ? defaultValue : DortaRo.GetAsBool(value);
			return state;
		}

		/// <summary>
		/// Gets a property value or a default.
		/// </summary>
		/// <param name="name">query object property</param>
		/// <param name="defaultValue">default value</param>
		/// <returns></returns>
		public string GetPropertyOrDefault(string name, string defaultValue)
		{
			// Only a missing key gives the default; a stored empty string is returned as is.
			string value = properties.sj(name.ToLower());
			string state = value == null ? defaultValue : value;
			return state;
		}

		public ItemList<string> GetPropertyNames()
		{
			ItemList<string> names = new ItemList<string>();
			ObjectEnumerator e = properties.sz();
			while (e.HasNext())
			{
				string name = (string)e.Next();
				names.Add(name);
			}
			return names;
		}

		/// <summary>
		/// Refreshes the OAuth token before running a script, except for Info calls and for Schema
		/// calls when UseOAuthForSchemaQuery is off. Those calls are described as schema caching
		/// here and skip the token check.
		/// </summary>
		public ObjectList Execute(string path, ValueCollector parameters, int method, ExecutionMode mode)
		{
			 bool useOAuthForSchema = AppConfig.dcn.n("UseOAuthForSchemaQuery");
			 bool isSchemaQuery = mode == ExecutionMode.Schema;
			 bool isInfoQuery = mode == ExecutionMode.Info;
			 bool schemacaching = isInfoQuery || (isSchemaQuery && !useOAuthForSchema);
			if (oauthHandler!=null && oauthHandler.IsOAuthEnabled()==true && !schemacaching)
			{
				oauthHandler.EnsureValidToken();
			}
			ObjectList retval = this.ExecuteCore(path, parameters, method, mode);
           return retval;
		}

		/// <summary>
		/// Runs one script and returns the items it produces. First it sets up the engine: the
		/// configuration objects, the HTTP method parameter and the pseudo: properties. Then it
		/// resolves the path to a file, a file under the location, or an embedded resource. Last it
		/// reads the collected items and updates hasMoreResults. When rsbConnection is null, the
		/// full InitializeCache runs first.
		/// </summary>
		internal ObjectList ExecuteCore(string path, ValueCollector parameters, int method, ExecutionMode mode)
		{
			if (parameters == null)
			{
				parameters = new ValueCollector();
			}
			if (rsbConnection == null)
			{
				this.InitializeCache();
			}
			rsbConnection.ns();
			((ContextProvider)rsbConnection.nn()).sw().aso.ahj = true;
			((ContextProvider)rsbConnection.nn()).sw().aso.ahk = true;
			bool fGetInfo = false;
			if (parameters.Contains("@info"))
			{
				fGetInfo = true;
			}
			z collector = new z(rsbConnection.nn(), fGetInfo);
			rsbConnection.sX(collector);
			if (properties != null)
			{
				// Connect mode passes the whole property set to the script as parameters, so the
				// connect script can see every connection setting.
				if (mode == ExecutionMode.Connect)
				{
					MelmeTro.RSBItem propsItem = rsbConnection.nt();
					propsItem.CopyFrom(rsbConnection.nE());
					ObjectEnumerator e = properties.sz();
					while (e.HasNext())
					{
						string o = (string)e.Next();
						parameters.sQ(o, properties.sj(o));
					}
				}
				MelmeTro.RSBBasicItem[] rssObjects = null;
				// The array holds one slot for the wrapper of this connection plus one for each
				// non-null parameter scope, filled in that order. For example, primary and
				// tertiary scopes give three slots: the wrapper, primary, tertiary.
				int configCnt = 1;
				if (primaryParameters != null)
				{
					QueryCommand command = primaryParameters.a();
					if (command.ss() != null)
					{
						// Set to true here and not reset anywhere in this class.
						hasQueryFilter = true;
					}
					configCnt++;
				}
				if (secondaryParameters != null)
				{
					configCnt++;
				}
				if (tertiaryParameters != null)
				{
					configCnt++;
				}
				rssObjects = new MelmeTro.RSBBasicItem[configCnt];
				configCnt = 0;
				rssObjects[configCnt++] = new sg(this);
				if (primaryParameters != null)
				{
					rssObjects[configCnt++] = primaryParameters;
				}
				if (secondaryParameters != null)
				{
					rssObjects[configCnt++] = secondaryParameters;
				}
				if (tertiaryParameters != null)
				{
					rssObjects[configCnt++] = tertiaryParameters;
				}
				rsbConnection.sQ(rssObjects);
			}
			// Method codes map to 0 GET, 1 POST, 2 MERGE, 3 DELETE and 4 GETDELETED; any other
			// value adds no method parameter.
			switch (method)
			{
				case 0:
				parameters.sQ("@x-http-method", "GET");
				break;
				case 1:
				parameters.sQ("@x-http-method", "POST");
				break;
				case 2:
				parameters.sQ("@x-http-method", "MERGE");
				break;
				case 3:
				parameters.sQ("@x-http-method", "DELETE");
				break;
				case 4:
				parameters.sQ("@x-http-method", "GETDELETED");
				break;
			}
			rsbConnection.sH(parameters);

			{
				ObjectEnumerator eEG = properties.sz();
				((ContextItem)rsbConnection.nE()).sK(true);
				while (eEG.HasNext())
				{
					string o = (string)eEG.Next();
					// Properties named "pseudo:x" (in any case) are set as attribute "x" on the
					// engine's input item. For example, "pseudo:region" sets "region".
					if (o.ToLower().StartsWith("pseudo:"))
					{
						string param = ReadModeOptions.sI(o, "pseudo:".Length);
						rsbConnection.nE().SetAttr(param, properties.sj(o));
					}
				}

			}
			if (mode == ExecutionMode.Query && primaryParameters != null)
			{
				QueryCommand query = primaryParameters.a();
				if (query.w() != null && query.w().acc != null)
				{
					object ifETag = query.w().acc.X();
					// When the condition's evaluated value is false, the query returns an empty
					// list without running the script. When it is true, the condition is removed.
					// Any other value replaces it as a Condition.
					if (ifETag.Equals(false))
					{
						return new ObjectList();
					}
					if (ifETag.Equals(true))
					{
						query.w().acc = null;
					}
					else
					{
						query.w().acc = (Condition)ifETag;
					}
				}
				if (query.I() != null)
				{
					MelmeTro.RSBItem props = rsbConnection.nE();
					((ContextItem)props).sK(true);
					// Each column definition of the command is written as a set of "#"-suffixed
					// indexed attributes, one entry per column, so the script sees them as
					// parallel lists.
					foreach (EK uCol in query.I().g)
					{
						props.SetAttr("columnname#", uCol.acu);
						props.SetAttr("datatype#", uCol.n);
						props.SetAttr("rsbdatatype#", uCol.H());
						props.SetAttr("iskey#", string.Concat((object)uCol.acw));
						props.SetAttr("columnsize#", uCol.s ?? "");
						props.SetAttr("isnullable#", string.Concat((object)uCol.acv));
						props.SetAttr("columndefault#", uCol.E ?? "");
						props.SetAttr("autoincrement#", string.Concat((object)uCol.acx));
					}
				}
			}
			// Default mode or an existing file runs the path directly. Otherwise the file is
			// looked for relative to the location. If it is not there, the embedded resource
			// registered under the uppercased name is loaded. A name with neither gives "Invalid
			// object name".
			if (mode == ExecutionMode.Default || new FileEntry(path).Exists())
			{
				rsbConnection.sI(path);
			}
			else
			{
				string defSchemaPath = this.FindFilePath(this.GetLocation(),false);
				string p1 = DataUtils.sI(rsbConnection.nn(), path);
				string p2 = DataUtils.sC(rsbConnection.nn(), path);
				string tempItmPath = DataUtils.sw(defSchemaPath, p1);
				if (DataUtils.sH(tempItmPath))
				{
					rsbConnection.sI(tempItmPath);
				}
				else
				{
					string resourceText = SchemaRegistry.EH(p1.ToUpper());
					if (DataUtils.ng(resourceText))
					{
						throw new Exception(DataUtils.nL("Invalid object name '{0}'.", p2));
					}
					MelmeTro.RSBContext context = rsbConnection.nn();
					RequestContext requestContext = ((ContextProvider)context).sw();
					var loader = new ResourceLoader((string)null);
					requestContext.nr().ahi = true;
					requestContext.nr().K = this.GetLocation();
					loader.g(defSchemaPath, p1, resourceText, null, null);
					loader.sL(requestContext);
				}
			}
			lastInfoItem = collector.M();
			ObjectList data = collector.V();
			collector.a();
			rsbConnection.ns();
			hasMoreResults = false;
			// For example, maxCacheItems=100 and 101 returned rows set hasMoreResults in Query
			// mode. Other modes leave it false.
			if (maxCacheItems != -1 && data.ItemCount() > maxCacheItems && mode == ExecutionMode.Query)
			{
				hasMoreResults = true;
			}
			return data;
		}

		public void ClearCurrentPage()
		{
			currentPage = null;
		}

		/// <summary>
		/// Builds a "key="value"" list joined by ";" from the properties, sorted by key, so the
		/// same settings give the same string whatever order they were set in. Empty values and
		/// connectionobject are skipped, and "_" keys are skipped unless includeHidden. Inner
		/// quotes are doubled, so x"y becomes "x""y".
		/// </summary>
		internal string BuildConnectionString(bool includeHidden)
		{
			StringBuilder constr = new StringBuilder();
			ObjectList o = new ObjectList();
			ObjectEnumerator e = properties.sz();
			while (e.HasNext())
			{
				string obj = (string)e.Next();
				o.Add(obj);
			}
			o.Sort();
			for (int i = 0; i < o.ItemCount(); i++)
			{
				string eObj = (string)o.GetAt(i);
				string attValue = properties.sj(eObj);
				if (attValue.Equals("") || eObj.Equals(ConnectionObjectKey))
				{
					continue;
				}
				if (!includeHidden && eObj.StartsWith("_"))
				{
					continue;
				}
				attValue = "\"" + attValue.Replace("\"", "\"\"") + "\"";
				if (constr.Length > 0)
				{
					constr.Append(";");
				}
				constr.Append(DataUtils.nL("{0}={1}", eObj, attValue));
			}
			string connectionString = constr.ToString();
			return connectionString;
		}

		/// <summary>
		/// Starts a new page when the last item carries a next-rows token that differs from the
		/// current page's token. The token is also added to the parameters so the next run requests
		/// that page. A missing token, or the same token again, clears the page and ends paging.
		/// </summary>
		public void UpdateCurrentPage(MelmeTro.RSBItem lastItem, ValueCollector parameters, string path, ParameterScope scope)
		{
			string nextToken = lastItem.GetAttr(StatementExecutor.NextRowsMarker);
			if (nextToken != null && !nextToken.Equals("") && (currentPage == null || !nextToken.Equals(currentPage.s)))
			{
				parameters.sQ(StatementExecutor.NextRowsMarker, nextToken);
				y newNextToken = new y();
				newNextToken.s = nextToken;
				newNextToken.qa = parameters;
				newNextToken.qb = scope;
				newNextToken.g = path;
				currentPage = newNextToken;
			}
			else
			{
				currentPage = null;
			}
		}

		public ItemList<MelmeTro.RSBItem> GetSchemaObjects(SchemaObjectKind kind, string pattern)
		{
			ItemList<MelmeTro.RSBItem> retval = this.GetSchemaObjects(kind, pattern, false);
			return retval;
		}

		public ItemList<MelmeTro.RSBItem> GetSchemaObjects(SchemaObjectKind kind, string pattern, bool referenced)
		{
			var retVal = GetSchemaObjects(kind, pattern, referenced, true);
			return retVal;
		}

		/// <summary>
		/// Lists tables or views matching a pattern. It uses the schema cache when both the
		/// hierarchical and referenced entries for the pattern are cached. Otherwise it collects
		/// local and embedded scripts and the system tables or views script, loading that script's
		/// results from metadata tables when enabled. Each found entry is cached, and the matches
		/// are returned: raw items when referenced, built schema items otherwise. Timing is logged
		/// when logResult is true.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetSchemaObjects(SchemaObjectKind kind, string pattern, bool referenced, bool logResult)
		{
			ExecutionLog stopwatch = new ExecutionLog();
			stopwatch.sj("Executed table schema query: Table Pattern: [" + pattern + "], ");
			long startTime = Clock.CurrentUnixMillis();
			ItemList<MelmeTro.RSBItem> exclFiles = new ItemList<MelmeTro.RSBItem>();
			string filePath;
			ValueCollector cProps;
			ItemList<MelmeTro.RSBItem> retval = null;
			ItemList<MelmeTro.RSBItem> _map = null;
			try
			{
				cProps = new ValueCollector();
				retval = new ItemList<MelmeTro.RSBItem>();
				_map = new ItemList<MelmeTro.RSBItem>();
				List<string> addedCols = new List<string>();
				// A null or empty pattern is never found in the cache, so listing all objects
				// always goes through discovery.
				var data = this.GetCachedSchemaItem(connectionSignature, pattern, nj.v.Hierarchical, kind, schemaCacheDuration);
				var _data = this.GetCachedSchemaItem(connectionSignature, pattern, nj.v.Referenced, kind, schemaCacheDuration);
				if (data != null && _data != null)
				{
					_map.Add(_data);
					retval.Add(data);
					addedCols.Add(pattern.ToUpper());
				}
				if (!(retval.ns() > 0 && _map.ns() > 0))
				{
					string cName = "";
					String cSchema = "";
					switch (kind)
					{
						case SchemaObjectKind.GETALLVIEWS:
						cName = SchemaHelper.ViewsSysTable + "." + SchemaHelper.RsdExtension;
						cSchema = SchemaHelper.ViewsSysTable;
						break;
						default:
						cName = SchemaHelper.TablesSysTable + "." + SchemaHelper.RsdExtension;
						cSchema = SchemaHelper.TablesSysTable;
						break;
					}
					ItemList<MelmeTro.RSBItem> inodata = this.ListSchemaObjects(kind);
					foreach (MelmeTro.RSBItem data_1 in inodata)
					{
						String aName = data_1.GetAttr(SchemaHelper.TableItemNameAttr);
						if (aName != null && aName.Length > 0)
						{
							MelmeTro.RSBItem tRs = SchemaHelper.BuildSchemaItem(data_1.GetAttr(SchemaHelper.TableItemNameAttr), kind, data_1.GetAttr(SchemaHelper.ExtraPropertiesAttr));
							retval.Add(tRs);
							_map.Add(data_1);
							addedCols.Add(aName.ToUpper());
						}
					}
					if (DataUtils.sH(DataUtils.sw(this.GetLocation(), cName)) || SchemaHelper.TableExists(cName.ToUpper()))
					{
						filePath = DataUtils.sw(this.GetLocation(), cName);
						if (!DataUtils.ng(pattern))
						{
							cProps.sQ("TableName", pattern);
						}
						tF m = null;
						ItemList<MelmeTro.RSBItem> mData = null;
						try
						{
							if (IsCacheMetadataEnabled())
							{
								m = OpenMetadataConnection(GetCacheProvider(), GetCacheConnection());
								try
								{
									mData = this.LoadMetadata(m, cSchema, pattern);
								}
								catch (Exception)
								{
									mData = null;
								}
							}
							if (mData==null || mData.ns() < 1)
							{
								ObjectList metaData = this.Execute(filePath, cProps, 0, ExecutionMode.Schema);
								mData = ItemHelper.ToItemList(metaData);
								if (IsCacheMetadataEnabled())
								{
									try
									{
										this.WriteMetadataTable(m, cSchema, mData);
									}
									catch (Exception)
									{
									}
								}
							}
						}
						finally
						{
							CloseMetadataConnection(m);
						}
						foreach (MelmeTro.RSBItem data_2 in mData)
						{
							String aName = data_2.GetAttr(SchemaHelper.TableItemNameAttr);
							// Names already found among the scripts are skipped, so a local or
							// embedded script takes precedence over an entry of the same name from
							// the system script.
							if (aName != null && aName.Length > 0 && !addedCols.Contains(aName.ToUpper()))
							{
								String tempAName = data_2.GetAttr(SchemaHelper.TableItemNameAttr);
								MelmeTro.RSBItem tRs = SchemaHelper.BuildSchemaItem(tempAName, kind, data_2.GetAttr(SchemaHelper.ExtraPropertiesAttr));
								addedCols.Add(tempAName);
								retval.Add(tRs);
								_map.Add(data_2);
							}
						}
					}
				}
				// Sorting makes the cache writes and the returned list follow name order. Each
				// name matches at most one item in each list because of the breaks below.
				addedCols.Sort();
				String key = SchemaHelper.TableItemNameAttr;
				foreach (String cName in addedCols)
				{
					foreach (MelmeTro.RSBItem data_2 in retval)
					{
						String tabName = data_2.GetAttr(key);
						if (NameComparer.sz(tabName, cName))
						{
							this.CacheSchemaItem(connectionSignature, tabName, data_2, nj.v.Hierarchical, kind, schemaCacheDuration);
							if (DataUtils.ng(pattern) || NameComparer.sz(tabName, pattern))
							{
								if (!referenced)
								{
									exclFiles.Add(data_2);
								}
								break;
							}
						}
					}
					foreach (MelmeTro.RSBItem data_3 in _map)
					{
						String tabName = data_3.GetAttr(key);
						if (NameComparer.sz(tabName, cName))
						{
							this.CacheSchemaItem(connectionSignature, tabName, data_3, nj.v.Referenced, kind, schemaCacheDuration);
							if (DataUtils.ng(pattern) || NameComparer.sz(tabName, pattern))
							{
								if (referenced)
								{
									exclFiles.Add(data_3);
								}
								break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				stopwatch.sj("Error: " + DataUtils.nQ(e));
				if (logResult)
				{
					this.LogMessage(stopwatch.ng(), 1);
				}
				throw e;
			}
			long finishTime = Clock.CurrentUnixMillis();
			stopwatch.sj("Success: " + exclFiles.ns() + " results (" + (finishTime - startTime) + " ms)");
			if (logResult)
			{
				this.LogMessage(stopwatch.ng(), 1);
			}
			return exclFiles;
		}

		/// <summary>
		/// Lists schema objects from the location's script files and then from embedded scripts.
		/// For tables and views, only .rsd scripts are used, placed by their methods through
		/// GetMethodsKind. For procedures, only non-.rsd scripts are used. Names found locally hide
		/// embedded ones, and embedded names starting with "SYS_" are skipped.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> ListSchemaObjects(SchemaObjectKind kind)
		{
			bool isRestricted = kind != SchemaObjectKind.GETALLPROCEDURES; 
			var duplicates = new ItemList<string>();
			ItemList<MelmeTro.RSBItem> retval = new ItemList<MelmeTro.RSBItem>();
			ItemList<MelmeTro.RSBItem> exclFiles = new ItemList<MelmeTro.RSBItem>();
			if (this.GetLocation() != null && this.GetLocation() != "")
			{
				exclFiles = this.GetLocalSchemaFiles();
			}
			//Deduping the table names here for the special case where the rsd/rsb schema get used by all the methods: get tables, update table, getprocedures etc
			for (int i = 0; i < exclFiles.ns(); i++)
			{
				MelmeTro.RSBItem x = exclFiles.sj(i);
				var n = StripExtension(x.GetAttr("rsb:filename"));
				var isRsd = this.IsDesignFile(x.GetAttr("rsb:filename"));
				if (isRestricted && isRsd)
				{
					SchemaObjectKind methodsType = this.GetMethodsKind(x.GetAttr("rsb:methods"));
					if (kind == methodsType)
					{
						duplicates.Add(n.ToUpper());
						MelmeTro.RSBItem newRsBItem = ItemHelper.CreateMetaItem();
						newRsBItem.SetAttr(SchemaHelper.TableItemNameAttr, n);
						newRsBItem.SetAttr(SchemaHelper.ExtraPropertiesAttr, x.GetAttr("rsb:properties"));
						retval.Add(newRsBItem);
					}
				}
				else if (!isRestricted && !isRsd)
				{
					MelmeTro.RSBItem newRsBItem = ItemHelper.CreateMetaItem();
					duplicates.Add(n.ToUpper());
					newRsBItem.SetAttr(SchemaHelper.TableItemNameAttr, n);
					newRsBItem.SetAttr(SchemaHelper.ExtraPropertiesAttr, x.GetAttr("rsb:properties"));
					retval.Add(newRsBItem);
				}
			}
			ItemList<MelmeTro.RSBItem> tablesandviews = this.GetEmbeddedSchemas();
			for (int i = 0; i < tablesandviews.ns(); i++)
			{
				string n = tablesandviews.sj(i).GetAttr("embeddedname");
				if (duplicates.Contains(StripExtension(n.ToUpper())))
				{
					continue;
				}
				if (n.ToUpper().StartsWith("SYS_"))
				{
					continue;
				}
				// Embedded names are compared to the uppercase ".RSD" suffix that
				// GetEmbeddedSchemas appends.
				if (isRestricted && n.EndsWith(".RSD"))
				{
					MelmeTro.RSBItem newRsBItem = ItemHelper.CreateMetaItem();
					SchemaObjectKind methodsType = this.GetMethodsKind(tablesandviews.sj(i).GetAttr("info:methods"));
					if (kind == methodsType)
					{
						duplicates.Add(StripExtension(n).ToUpper());
						newRsBItem.SetAttr(SchemaHelper.TableItemNameAttr, StripExtension(n));
						newRsBItem.SetAttr(SchemaHelper.ExtraPropertiesAttr, tablesandviews.sj(i).GetAttr("info:properties"));
						retval.Add(newRsBItem);
					}
				}
				else if (!isRestricted && !n.EndsWith(".RSD"))
				{
					MelmeTro.RSBItem newRsBItem = ItemHelper.CreateMetaItem();
					duplicates.Add(StripExtension(n).ToUpper());
					newRsBItem.SetAttr(SchemaHelper.TableItemNameAttr, StripExtension(n));
					newRsBItem.SetAttr(SchemaHelper.ExtraPropertiesAttr, tablesandviews.sj(i).GetAttr("info:properties"));
					retval.Add(newRsBItem);
				}
			}
			return retval;
		}

		/// <summary>
		/// Grabs the RSD and RSB files from resources
		/// </summary>
		private ItemList<MelmeTro.RSBItem> GetEmbeddedSchemas()
		{
			// Runs each embedded .RSD or .RSB resource in info mode and names it by its first
			// item's info:name, with spaces removed, plus the extension. For example, "Order
			// Items" from an .RSD resource becomes "OrderItems.RSD". The suffix test is
			// case-sensitive, so only uppercase extensions are included.
			ValueCollector p = new ValueCollector();
			string[] embeddedFiles = SchemaRegistry.i();
			var retval = new ItemList<MelmeTro.RSBItem>();
			p.sQ("@info", "1");
			foreach (string efile in embeddedFiles)
			{
				if (!efile.EndsWith(".RSD") && !efile.EndsWith(".RSB"))
				{
					continue;
				}
				ObjectList data = this.Execute(efile, p, 1, ExecutionMode.Info);
				MelmeTro.RSBItem presource = (MelmeTro.RSBItem)data.ItemAt(0);
				String namepart = presource.GetAttr("info:name");
				namepart = namepart.Replace(" ", "");
				if (efile.EndsWith(".RSD"))
				{
					namepart += ".RSD";
				}
				else
				{
					namepart += ".RSB";
				}
				presource.SetAttr("embeddedname", namepart);
				retval.Add(presource);
			}
			return retval;
		}

		/// <summary>
		/// Returns just the filename without the extension
		/// </summary>
		private string StripExtension(string fileName)
		{
			string fname = Path.GetFileNameWithoutExtension(fileName);
			return fname;
		}

		/// <summary>
		/// Gets the methods this query file supports. It can be both or get only
		/// </summary>
		private SchemaObjectKind GetMethodsKind(string methods)
		{
			// Classifies a script by its methods. Empty, or GET alone, means a view (read only).
			// GET plus at least one other method means a table. Any list without GET throws. For
			// example, "GET,POST" gives GETALLTABLES, while "POST" throws.
			ObjectList methodslist = new ObjectList();
			if (methods == null || methods == "")
			{
				return SchemaObjectKind.GETALLVIEWS;
			}
			else if (!methods.Contains(","))
			{
				if (ReadModeOptions.su(methods, "GET"))
				{
					return SchemaObjectKind.GETALLVIEWS;
				}
				throw new RSBException("", "Illegal method " + methods + " found in script.");
			}
			else
			{
				String[] methodNames = DataUtils.X(methods, true, ", ");
				foreach (String m in methodNames)
				{
					methodslist.Add(m.ToUpper());
				}
				if (methodslist.Contains("GET"))
				{
					if (methodslist.ItemCount() > 1)
					{
						return SchemaObjectKind.GETALLTABLES;
					}
					return SchemaObjectKind.GETALLVIEWS;
				}
				throw new RSBException("", "Illegal method " + methods + " found in script.");
			}
		}

		/// <summary>
		/// Lists .rsb and .rsd files in the folder derived from the location, skipping names that
		/// start with SchemaHelper.SysPrefix. It then loads each file to record its methods and
		/// properties. A file with no service definition keeps only its path and name.
		/// </summary>
		private ItemList<MelmeTro.RSBItem> GetLocalSchemaFiles()
		{
			string locality = DataUtils.sI(this.GetLocation());
			var dataFiles = new ItemList<MelmeTro.RSBItem>();
			if (locality != null && !locality.Equals(""))
			{
				var localityfold = new DirectoryInfo(locality);

				var contents = localityfold.GetFiles("*.*");
				foreach (FileInfo file in contents)
				{
					string fName = file.Name.ToLower();
					if (!(fName.EndsWith(".rsb") || fName.EndsWith(".rsd")) || fName.StartsWith(SchemaHelper.SysPrefix))
					{
						continue;
					}
					MelmeTro.RSBItem fItem = ItemHelper.CreateMetaItem();
					fItem.SetAttr("rsb:fullpath", file.FullName);
					fItem.SetAttr("rsb:filename", file.Name);
					dataFiles.Add(fItem);
				}
				foreach (MelmeTro.RSBItem fItem in dataFiles)
				{
					var fFullpath = fItem.GetAttr("rsb:fullpath");
					var paContext = new ResourceLoader(fFullpath);
					paContext.sP();
					OperationService query = paContext.aqe.sB();
					if (query == null)
					{
						continue;
					}
					fItem.SetAttr("rsb:methods", query.Methods);
					fItem.SetAttr("rsb:properties", query.Properties);
				}
			}
			return dataFiles;
		}

		public ItemList<MelmeTro.RSBItem> GetColumns(string tableName)
		{
			ItemList<MelmeTro.RSBItem> retval = this.GetColumns(tableName, nj.v.Hierarchical);
			return retval;
		}


		/// <summary>
		/// For script tables, returns the INPUT columns, with wildcard names kept through the "*=*"
		/// filter. For service tables, returns one string column of size 0 for each name in the
		/// PseudoColumns application setting. Any other source gives an empty list.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetInputColumns(string tableName)
		{
			SourceKind bType = SchemaHelper.ResolveSourceKind(this.GetLocation(), tableName);
		   var retVal = new ItemList<MelmeTro.RSBItem>();
			if (bType == SourceKind.Script)
			{
				ItemList<MelmeTro.RSBItem> refCols = this.GetItemsForTable(tableName, "*=*");
				foreach (MelmeTro.RSBItem rd in refCols)
				{
					var pType = rd.GetAttr("info:type");
					if ("INPUT".Equals(pType.ToUpper()))
					{    
						retVal.Add(rd);
				   }
				}
			}
			else if (bType == SourceKind.Service)
			{
				string p = AppConfig.dcn.t("PseudoColumns");
				foreach (string pname in DataUtils.X(p, true, ","))
				{
					retVal.Add(SchemaHelper.CreateColumnItem(tableName, pname, 0, "string", false, false));
				}
			}
			return retVal;
		}

		/// <summary>
		/// Gets the columns of a table.
		/// </summary>
		/// <param name="tableName">Table Name</param>
		public ItemList<MelmeTro.RSBItem> GetColumnsByType(string tableName, int columnType)
		{
			// 1 selects referenced columns; 0 and any other value select hierarchical ones.
			nj.v retType = nj.v.Hierarchical;
			if (columnType == 0)
			{
				retType = nj.v.Hierarchical;
			}
			else if (columnType == 1)
			{
				retType = nj.v.Referenced;
			}
			ItemList<MelmeTro.RSBItem> retval = this.GetColumns(tableName, retType);
			return retval;
		}

		/// <summary>
		/// Gets the columns of a table.
		/// </summary>
		/// <param name="tableName">Table Name</param>
		/// <param name="columnType">HIERARCHICAL or REFERENCED</param>
		public ItemList<MelmeTro.RSBItem> GetColumns(string tableName, nj.v columnType)
		{
			// Returns a table's columns. Both the hierarchical and referenced lists come from the
			// schema cache when both are present. Otherwise they are fetched from the service or
			// the script and cached. In either case they are registered on primaryParameters under
			// the lowercased table name. An empty result throws, and the failure is logged and
			// rethrown, so callers get either a non-empty list or an exception.
			ExecutionLog stopwatch = new ExecutionLog();
			stopwatch.sj("Executed column schema query: [" + tableName + "]. ");
			long startTime = Clock.CurrentUnixMillis();
			ItemList<MelmeTro.RSBItem> result = null;
			ItemList<MelmeTro.RSBItem> retval = null;
			ItemList<MelmeTro.RSBItem> ref_map = null;
			ItemList<MelmeTro.RSBItem> ref_ref_map = null;
			ItemList<MelmeTro.RSBItem> retData;
			SourceKind fileType;
			long finishTime;
			try
			{
				ref_map = this.GetCachedColumns(connectionSignature, tableName, nj.v.Hierarchical, schemaCacheDuration);
				ref_ref_map = this.GetCachedColumns(connectionSignature, tableName, nj.v.Referenced, schemaCacheDuration);
				if (ref_map != null && ref_ref_map != null)
				{
					if (primaryParameters != null)
					{
						primaryParameters.qn.sQ(tableName.ToLower(), ref_ref_map);
						primaryParameters.s.sQ(tableName.ToLower(), ref_map);
					}
					if (columnType == nj.v.Hierarchical)
					{
						result = ref_map;
					}
					else
					{
						result = ref_ref_map;
					}
				}
				else
				{
					retval = new ItemList<MelmeTro.RSBItem>();
					retData = new ItemList<MelmeTro.RSBItem>();
					fileType = SchemaHelper.ResolveSourceKind(this.GetLocation(), tableName);
					if (fileType == SourceKind.Service)
					{
						retData = this.GetServiceColumns(tableName);
						retval = this.BuildTableColumns(tableName, retData);
					}
					else if (fileType == SourceKind.Script)
					{
						// For scripts, the hierarchical and referenced lists are the same object.
						retval = this.GetItems(tableName);
						retData = retval;
					}
					if (primaryParameters != null)
					{
						primaryParameters.qn.sQ(tableName.ToLower(), retData);
						primaryParameters.s.sQ(tableName.ToLower(), retval);
					}
					this.CacheColumns(connectionSignature, tableName, retval, nj.v.Hierarchical, schemaCacheDuration);
					this.CacheColumns(connectionSignature, tableName, retData, nj.v.Referenced, schemaCacheDuration);
					if (columnType == nj.v.Referenced)
					{
						result = retData;
					}
					else
					{
						result = retval;
					}
				}
				if (result.ns() <= 0)
				{
					throw new Exception("Unable to retrieve columns for table [" + tableName + "].");
				}
			}
			catch (Exception e)
			{
				stopwatch.sj("Error: " + DataUtils.nQ(e));
				this.LogMessage(stopwatch.ng(), 1);
				throw e;
			}
			finishTime = Clock.CurrentUnixMillis();
			stopwatch.sj("Success: " + result.ns() + " results (" + (finishTime - startTime) + " ms)");
			this.LogMessage(stopwatch.ng(), 1);
			return result;
		}

		/// <summary>
		/// Returns the key and foreign-key columns. A column whose reference has no "." throws, and
		/// is logged, because the referenced table and column cannot be separated. For other
		/// references, elements 0 and 1 of DataUtils.nn(reference, ".") become the referenced table
		/// and column.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetKeyColumns(string tableName, nj.v columnType)
		{
			ItemList<MelmeTro.RSBItem> columnData = this.GetColumns(tableName, columnType);
			ItemList<MelmeTro.RSBItem> refColumns = new ItemList<MelmeTro.RSBItem>();
			for (int tc = 0; tc < columnData.ns(); tc++)
			{
				MelmeTro.RSBItem column = columnData.sj(tc);
				bool iskey = DataUtils.sy(column.GetAttr(SchemaHelper.IsKeyAttr),false);
				String fkReference = column.GetAttr(SchemaHelper.ReferenceAttr);
				bool isKeyU = !DataUtils.ng(fkReference);
				if (isKeyU && fkReference.IndexOf(".") == -1)
				{
					String err = "Reference (" + fkReference + ") doesn't contain tablename and colname.";
					this.LogMessage(err, 1);
					throw new Exception(err);
				}
				else if (iskey || isKeyU)
				{
					MelmeTro.RSBItem rData = ItemHelper.CreateMetaItem();
					rData.SetAttr(SchemaHelper.TableNameAttr, column.GetAttr(SchemaHelper.TableNameAttr));
					rData.SetAttr(SchemaHelper.ColumnNameAttr, column.GetAttr(SchemaHelper.ColumnNameAttr));
					rData.SetAttr(SchemaHelper.IsKeyAttr, column.GetAttr(SchemaHelper.IsKeyAttr));
					if (isKeyU)
					{
						rData.SetAttr(SchemaHelper.IsForeignKeyAttr, "True");
						rData.SetAttr(SchemaHelper.ReferencedTableNameAttr, DataUtils.nn(fkReference, ".")[0]);
						rData.SetAttr(SchemaHelper.ReferencedColumnNameAttr, DataUtils.nn(fkReference, ".")[1]);
					}
					refColumns.Add(rData);
				}
			}
			return refColumns;
		}

		/// <summary>
		/// Converts raw service column rows into column items with sequential ordinals. The scale
		/// comes from the decimal-digits attribute, then the numeric-scale attribute, then "scale".
		/// The size is adjusted before the scale, as in BuildColumnItems, and nullability falls
		/// back to a second attribute name.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> BuildTableColumns(string tableName, ItemList<MelmeTro.RSBItem> columns)
		{
			ItemList<MelmeTro.RSBItem> retVal = new ItemList<MelmeTro.RSBItem>();
			int o = 0;
			for (int i = 0; i < columns.ns(); i++)
			{
				MelmeTro.RSBItem data = columns.sj(i);
				var pType = data.GetAttr(SchemaHelper.SystemDataTypeAttr);
				pType = this.ApplyIgnoredTypes(pType);
				string psize = data.GetAttr(SchemaHelper.DecimalDigitsColumn);
				if (psize == null)
				{
					psize = data.GetAttr(SchemaHelper.NumericScaleAttr);
				}
				if (psize == null)
				{
					psize = data.GetAttr("scale");
				}
				var isize = data.GetAttr(SchemaHelper.ColumnSizeAttr);
				isize = this.AdjustSize(isize, pType);
				psize = this.AdjustScale(isize, psize, pType);
				String pnull = data.GetAttr(SchemaHelper.IsNullableAttr);
				if (pnull == null)
				{
					pnull = data.GetAttr(SchemaHelper.IsNullableColumn);
				}
				MelmeTro.RSBItem rData = SchemaHelper.CreateColumnItem(tableName, data.GetAttr(SchemaHelper.ColumnNameAttr), isize, o++, pType, DataUtils.sy(data.GetAttr(SchemaHelper.IsKeyAttr),false), DataUtils.sy(data.GetAttr(SchemaHelper.IsReadOnlyAttr),false), pnull, data.GetAttr(SchemaHelper.DescriptionAttr), data.GetAttr(SchemaHelper.PropertiesAttr), psize);
				rData.SetAttr(SchemaHelper.ReferenceAttr, data.GetAttr(SchemaHelper.ReferenceAttr));
				retVal.Add(rData);
			}
			return retVal;
		}

		/// <summary>
		/// Grabs the table definition from a service and caches that locally
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetServiceColumns(string tableName)
		{
			// Loads a service table's column rows. Metadata tables are tried first when
			// cachemetadata is on. When nothing is found and the connection is not offline, the
			// table-columns system script runs and its rows are saved back. An offline connection
			// with no saved metadata returns an empty list, which makes GetColumns throw.
			ItemList<MelmeTro.RSBItem> retVal = new ItemList<MelmeTro.RSBItem>();
			string cName = string.Concat(SchemaHelper.TableColumnsSysTable, ".", SchemaHelper.RsdExtension);
			string fName = DataUtils.sw(this.GetLocation(), cName);
			ValueCollector p = new ValueCollector();
			p.sQ("TableName", tableName);
			tF m = null;
			try
			{
				if (IsCacheMetadataEnabled())
				{
					m = OpenMetadataConnection(GetCacheProvider(), GetCacheConnection());
					try
					{
						retVal = this.LoadMetadata(m, SchemaHelper.TableColumnsSysTable, tableName) ?? retVal;
					}
					catch (Exception)
					{
					}
				}
				if (retVal.ns() == 0 && IsOffline() == false)
				{
					ObjectList metaData = this.Execute(fName, p, 0, ExecutionMode.Schema);
					retVal = ItemHelper.ToItemList(metaData);
					if (IsCacheMetadataEnabled())
					{
						foreach (MelmeTro.RSBItem metaDataItem in retVal)
						{
							// Each row is tagged with its table name, so the per-table delete in
							// SaveMetadata and the filter in LoadMetadata can find these rows
							// later.
							metaDataItem.SetAttr("tablename", tableName);
						}
						try
						{
							this.SaveMetadata(m, SchemaHelper.TableColumnsSysTable, retVal, tableName);
						}
						catch (Exception)
						{
						}
					}
				}
			}
			finally
			{
				CloseMetadataConnection(m);
			}
			return retVal;
		}

		/// <summary>
		/// Runs the disconnect script when it exists. A failure is logged and swallowed, so closing
		/// continues.
		/// </summary>
		private void Disconnect()
		{
			ExecutionLog stopwatch = new ExecutionLog();
			stopwatch.sj("Executed sys_disconnect: ");
			long startTime = Clock.CurrentUnixMillis();
			string component = SchemaHelper.DisconnectProcedure + "." + SchemaHelper.RsdExtension;
			if (DataUtils.sH(DataUtils.sw(this.GetLocation(), component)) || SchemaHelper.TableExists(component.ToUpper()))
			{
				string file = DataUtils.sw(this.GetLocation(), component);
				var noParam = new ValueCollector();
				try
				{
					this.Execute(file, noParam, 0, ExecutionMode.Disconnect);
				}
				catch (Exception ex)
				{
					stopwatch.sj(" Error: " + DataUtils.nQ(ex));
					this.LogMessage(stopwatch.ng(), 1);
					return;
				}
			}
			long finishTime = Clock.CurrentUnixMillis();
			stopwatch.sj("Success: (" + (finishTime - startTime) + " ms)");
			this.LogMessage(stopwatch.ng(), 1);
		}

		private void CloseMetadataConnection(tF connection)
		{
			if (connection != null)
			{
				connection.sI();
			}
		}

		/// <summary>
		/// Replaces the saved rows for one table. When the metadata table exists, rows whose
		/// tablename column equals tableName are deleted, with quotes doubled (O'Neil becomes
		/// 'O''Neil'). The new rows are then written. Any failure returns false instead of
		/// throwing.
		/// </summary>
		protected  internal bool SaveMetadata(tF connection, string table, ItemList<MelmeTro.RSBItem> rows, string tableName)
		{
			bool retval = false;
			if (connection != null && rows != null && rows.ns() != 0 && table != null && !table.Equals(""))
			{
				try
				{
					if (tD.Q(connection, table))
					{
					   String selecter = "DELETE FROM {0} WHERE ({1})";
						if (tableName != null && tableName.Length > 0)
						{
							tableName = "tablename = '" + tableName.Replace("'", "''") + "'";
						}
						String final = DataUtils.nL(selecter, connection.F(table), tableName);
						tD.u(connection, final);
					}
					retval = this.WriteMetadataTable(connection, table, rows);
				}
				catch (Exception)
				{
					retval = false;
				}
			}
			return retval;
		}

		/// <summary>
		/// Writes rows into a metadata table, creating it when missing. The column list comes from
		/// the first row's attribute names, so later rows are stored under those columns only. For
		/// example, three attributes give "INSERT INTO t (a,b,c) VALUES
		/// (&lt;prefix&gt;p1,&lt;prefix&gt;p2,&lt;prefix&gt;p3)". On any error tD.I is called for
		/// the table and false is returned.
		/// </summary>
		private bool WriteMetadataTable(tF connection, string table, ItemList<MelmeTro.RSBItem> rows)
		{
			bool retval = false;
			string paramPrefix = connection.ns();
			int counter = 1;
			if ((connection != null && rows != null && rows.ns() != 0 && table != null && !table.Equals("")))
			{
				try
				{
					string ctable = "";
					string itable = "";
					string itableparams = "";
					ObjectList parms = new ObjectList();
					string[] pkeys = rows.sj(0).ListAttrs();
					for (int i = 0; i < pkeys.Length; i++)
					{
						String o = pkeys[i];
						if (!itable.Equals(""))
						{
							ctable += ",";
							itable += ",";
							itableparams += ",";
						}
						parms.Add(o);
						ctable = ctable + connection.F(o) + " " + connection.u("string", 2000);
						itable += connection.F(o);
						itableparams = itableparams + paramPrefix + "p" + (counter++);
					}
					String a1 = ("INSERT INTO " + connection.F(table) + " (" + itable + ") VALUES (" + itableparams + ")");
					String a2 = ("CREATE TABLE " + connection.F(table) + " (" + ctable + ")");
					if (!tD.Q(connection, table))
					{
						tD.u(connection, a2);
					}
					foreach (MelmeTro.RSBItem o in rows)
					{
						ObjectList value = new ObjectList();
						for (int k = 0; k < parms.ItemCount(); k++)
						{
							String ax = (String)parms.ItemAt(k);
							String val = o.GetAttr(ax);
							value.Add(val);
						}
						tD.n(connection, a1, value);
					}
					retval = true;
				}
				catch (Exception)
				{
					if (connection != null)
					{
						tD.I(connection, table);
					}
				}
			}

			return retval;
		}

		/// <summary>
		/// Reads saved rows, filtered by tablename when one is given, turning each row into an item
		/// with one attribute per column and database nulls as "". It returns null when the table
		/// name or connection is missing, so callers can tell "metadata unavailable" from an empty
		/// list. On a read error it returns an empty list after calling tD.I.
		/// </summary>
		private ItemList<MelmeTro.RSBItem> LoadMetadata(tF connection, string table, string tableName)
		{
			ItemList<MelmeTro.RSBItem> retval = new ItemList<MelmeTro.RSBItem>();
			if ((table != null && table.Length != 0 && connection != null))
			{
				try
				{
					if (tD.Q(connection, table))
					{
						if (tableName != null && tableName.Length > 0)
						{
							tableName = connection.F("tablename") + "= '" + tableName.Replace("'", "''") + "'";
						}
						string actualquery = null;
						actualquery = tD.s(connection, table, tableName);
						connection.X(actualquery, false);
						connection.sB();
						while (connection.sy())
						{
							InfoElement genrow = new InfoElement();
							ContextItem genProp = new ContextItem(genrow);
							genProp.sK(true);
							MelmeTro.RSBItem fromProc = (MelmeTro.RSBItem)genProp;
							int colCount = connection.sP();
							for (int i = 0; i < colCount; i++)
							{
								object val = connection.B(i);
								if ((val == null) || (val == DBNull.Value))
								{
									val = "";
								}
								fromProc.SetAttr(connection.C(i), val.ToString());
							}
							retval.Add(fromProc);
						}
					}
				}
				catch (Exception)
				{
					retval.Clear();
					try
					{
						tD.I(connection, table);
					}
					catch (Exception)
					{
					}
				}
				return retval;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// A failure to open gives null, which makes the metadata helpers skip the cache for that
		/// call instead of failing the request.
		/// </summary>
		private tF OpenMetadataConnection(string provider, string connectionString)
		{
			tF aCacheConStr = null;
			try
			{
				aCacheConStr = tD.X(provider, connectionString);
			}
			catch (Exception)
			{
				aCacheConStr = null;
			}
			tF returnCon = aCacheConStr;
			return returnCon;
		}

		/// <summary>
		/// Same as InitializeCache, but logs success or failure at level 3; the exception is
		/// rethrown.
		/// </summary>
		public void OpenConnection()
		{
			try
			{
				this.InitializeCache();
			}
			catch (Exception e)
			{
				this.LogMessage("Connection failed to open.", 3);
				throw e;
			}
			this.LogMessage("Connection opened successfully.", 3);
		}

		/// <summary>
		/// Opens the connection. The order matters: settings are loaded from "other" and
		/// "applicationsettings", then the runtime settings file, then the engine is built, and
		/// only then are dynamic defaults filled in. The connection signature is computed after all
		/// loading, so it reflects the final settings. Numeric settings that do not parse throw.
		/// The instance is registered under cacheKey and marked open only after every step
		/// succeeds.
		/// </summary>
		public void InitializeCache()
		{
			this.ValidateLocation();
			queryProcessor = new nj(this);
			oauthHandler = new OAuthManager(this);
			this.LoadDefaultSettings();
			this.LoadRuntimeSettings();
			this.InitializeCacheFolder();
			this.LoadDynamicProperties();
			this.GetVerbosity();
			string cTypeStr = this.GetCacheProvider();
			string cConStr = this.GetCacheConnection();
			string iscaching;
			string embeddedqp;
			int r;
			// A provider other than the default cannot generate its own connection string, so it
			// must be given explicitly.
			if (!ReadModeOptions.su(cTypeStr, DefaultProvider) && DataUtils.ng(cConStr))
			{
				throw new Exception("You must provide the cache connection.");
			}
			if (!DataUtils.ng(cConStr))
			{
				primaryCache = this.CreateCacheDatabase();
			}
			connectionSignature = this.BuildConnectionString(false);
			embeddedqp = AppConfig.dcn.t("QueryProcessor");
			if (!embeddedqp.Equals(""))
			{
				mt = Ls.sV().o(properties);
				mt.o(this);
				mt.afe = this;
				mt.so();
			}
			iscaching = this.GetProperty("querycache");
			if (iscaching != null && iscaching.Length > 0)
			{
				// The shared query result cache is keyed by connection signature, so it is reused
				// when one already exists for identical settings; 0 leaves it off.
				queryCacheSize = 0;
				try
				{
					queryCacheSize = int.Parse(iscaching);
				}
				catch (Exception)
				{
					throw new Exception("You must provide a numeric value for QueryCache.");
				}
				if (queryCacheSize > 0)
				{
					queryResultCache = sL.s(connectionSignature);
					if (queryResultCache == null)
					{
						queryResultCache = sL.n(connectionSignature);
					}
				}
			}
			iscaching = this.GetProperty("schemacacheduration");
			if (iscaching != null && iscaching.Length > 0)
			{
				// An explicit 0 or a negative value turns off schema caching, because
				// GetSchemaCache returns null for such durations.
				schemaCacheDuration = 0;
				try
				{
					schemaCacheDuration = int.Parse(iscaching);
				}
				catch (Exception)
				{
					throw new Exception("You must provide a numeric value for SchemaCache.");
				}
			}
			if (properties.ContainsKey("emptyvaluemode"))
			{
				emptyValueMode = sa.s(properties.sj("emptyvaluemode"));
			}
			if (properties.ContainsKey("nullvaluemode"))
			{
				nullValueMode = sa.n(properties.sj("nullvaluemode"));
			}
			r = 0;
			{
				string f = properties.sj("maxconnections");
				if (f != null && f.Length > 0)
				{
					try
					{
						r = int.Parse(f);
						sV.E(r);
					}
					catch (Exception)
					{
						throw new Exception("You must provide an integer value for MaxConnections.");
					}
				}
			}
			this.InitializeIdentityQuery();
			sV.a().L(cacheKey, this);
			isOpen = true;
		}

		/// <summary>
		/// Maps cachedbtype to a database type by matching names; an empty value means Generic. Any
		/// unrecognized value throws.
		/// </summary>
		private tV GetCacheDbType()
		{
			string attVal = properties.sj("cachedbtype");
			tV retval = tV.Generic;
			if ((attVal == null) || (attVal.Length <= 0))
			{
				return retval;
			}
			if (ReadModeOptions.su(attVal, "MySQL"))
			{
				return tV.MySQL;
			}
			if (ReadModeOptions.su(attVal, "SQLServer"))
			{
				return tV.SQLServer;
			}
			if (ReadModeOptions.su(attVal, "Oracle"))
			{
				return tV.Oracle;
			}
			if (ReadModeOptions.su(attVal, "PostgreSQL"))
			{
				return tV.PostgreSQL;
			}
			if (ReadModeOptions.su(attVal, "Generic"))
			{
				return tV.Generic;
			}
			throw new Exception(string.Concat("Unrecognized 'Cache DB Type' value encountered: [", attVal, "]. Possible values are: 'MySQL', 'SQLServer', 'Oracle' and 'Generic'."));
		}

		/// <summary>
		/// Opens the temporary database at tempdblocation, or in memory when none is set, with the
		/// same cache options as the main cache. Errors are logged and rethrown with the message.
		/// </summary>
		internal ty CreateTempDatabase()
		{
			string loc = this.GetProperty("tempdblocation");
			try
			{
				tempDatabase = new ty(tQ.g, "data source=file:" + (loc==null || loc.Length<=0? ":memory:": loc));
				tempDatabase.o(this.GetCacheOptions());
				tempDatabase.so();
			}
			catch (Exception ee)
			{
				string errMsg = "Temp database creation failed. Error: " + DataUtils.nQ(ee);
				this.LogMessage(errMsg, 3);
				throw new Exception(errMsg);
			}
			this.LogMessage("Temp database created successfully.", 3);
			return tempDatabase;
		}

		/// <summary>
		/// Registers SCOPE_IDENTITY for queries. Custom functions are allowed per
		/// allowcustomfunctions, and preloading is triggered when preloaddata is true.
		/// </summary>
		private void InitializeIdentityQuery()
		{
			this.identityQuery = new IndexLock(DortaRo.GetAsBool(this.GetProperty(AllowCustomFunctionsKey)));
			this.identityQuery.L("SCOPE_IDENTITY", new sB(this));
			if (this.IsPreloadData())
			{
				this.identityQuery.a();
			}
		}

		/// <summary>
		/// The registration under cacheKey is removed and isOpen cleared even when releasing
		/// resources throws.
		/// </summary>
		public void CloseConnection()
		{
			try
			{
				this.ReleaseResources();
			}
			finally
			{
				sV.a().n(cacheKey);
				isOpen = false;
			}
		}

		/// <summary>
		/// Disconnect runs before CloseConnection because CloseConnection clears the properties and
		/// disposes the engine that the disconnect script needs.
		/// </summary>
		public void CloseAndReport()
		{
			try
			{
				this.Disconnect();
				this.CloseConnection();
			}
			catch (Exception e)
			{
				this.LogMessage("Connection failed to close.", 3);
				throw e;
			}
			this.LogMessage("Connection closed successfully.", 3);
		}

		/// <summary>
		/// Clearing the properties means a reopen needs every setting stored again.
		/// </summary>
		protected internal virtual void ReleaseResources()
		{
			this.DisposeResources();
			if (mt != null)
			{
				mt.sr();
			}
			properties = new Lookup<string, string>();
		}

		/// <summary>
		/// Releases the pending result, caches, temp database and engine. A failure to close the
		/// temp database is logged and rethrown, and the engine disposal after it is then skipped.
		/// </summary>
		protected  internal void DisposeResources()
		{
			if (pendingResult != null)
			{
				pendingResult.L();
				pendingResult = null;
			}
			if (secondaryCache != null)
			{
				secondaryCache.sr();
			}
			if (primaryCache != null)
			{
				primaryCache.sH();
			}
			if (tempDatabase != null)
			{
				try
				{
					tempDatabase.sr();
				}
				catch (Exception ee)
				{
					string errMsg = "Temp database failed to close. Error: " + DataUtils.nQ(ee);
					this.LogMessage(errMsg, 3);
					throw new Exception(errMsg);
				}
				this.LogMessage("Temp database closed successfully.", 3);
			}
			if (rsbConnection != null)
			{
				rsbConnection.Dispose();
			}
			rsbConnection = null;
			cacheWriter = null;
		}

		public void SetCacheItem(QueryResult result)
		{
			pendingResult = result;
		}

		/// <summary>
		/// A null or empty key, or one matching cachedItemsKey through ReadModeOptions.su, returns
		/// the stored list. Any other key, or nothing stored, returns a new empty list.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetCachedItems(string key)
		{
			if (!DataUtils.ng(cachedItemsKey))
			{
				if (key == null || key.Equals("") || ReadModeOptions.su(key, cachedItemsKey))
				{
					return cachedItems;
				}
			}
			return new ItemList<MelmeTro.RSBItem>();
		}

		public ItemList<MelmeTro.RSBItem> GetCachedItemsCollection()
		{
			return cachedItems;
		}

		public void SetCachedItems(string key, ItemList<MelmeTro.RSBItem> items)
		{
			cachedItemsKey = key;
			cachedItems = items;
		}

		/// <summary>
		/// Fetches the next page of a paged query. It resumes from result.kp, takes the parameter
		/// scope saved with that page, runs the query, and stores the new paging state back into
		/// result. A result without a page returns an empty list. The next token is read from the
		/// last returned item.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> ExecuteCachedQuery(QueryResult result)
		{
			ItemList<MelmeTro.RSBItem> retval = new ItemList<MelmeTro.RSBItem>();
			if (result.kp == null)
			{
				return retval;
			}
			currentPage = result.kp;
			primaryParameters = currentPage.qb;
			ExecutionLog stopwatch = new ExecutionLog();
			stopwatch.sj("Executed query [" + primaryParameters.a().Q() + "]. NextToken: [" + currentPage.s + "]. ");
			long startTime = Clock.CurrentUnixMillis();
			ObjectList temp = null;
			try
			{
				temp = this.Execute(currentPage.g, currentPage.qa, 0, ExecutionMode.Query);
				if (temp.ItemCount() > 0)
				{
					MelmeTro.RSBItem data = (MelmeTro.RSBItem)temp.ItemAt(temp.ItemCount() - 1);
					this.UpdateCurrentPage(data, currentPage.qa, currentPage.g, currentPage.qb);
				}
				else
				{
					this.ClearCurrentPage();
				}
				result.kp = currentPage;
			}
			catch (Exception e)
			{
				stopwatch.sj("Error: " + DataUtils.nQ(e));
				this.LogMessage(stopwatch.ng(), 1);
				throw e;
			}
			long finishTime = Clock.CurrentUnixMillis();
			stopwatch.sj("Success: (" + (finishTime - startTime) + " ms)");
			this.LogMessage(stopwatch.ng(), 1);
			return ItemHelper.ToItemList(temp);
		}

		/// <summary>
		/// Needs InitializeCache to have run first, because the query processor is created there.
		/// </summary>
		internal QueryResult CreateCacheQueryProcessor(QueryCommand command, ItemList<ParameterItem> parameters)
		{
			QueryResult query = queryProcessor.K(command, parameters);
			return query;
		}

		/// <summary>
		/// Prepares the design-time metadata cache file in a per-product folder under the user's
		/// application data. The product name comes from AssemblyProductAttribute, or the assembly
		/// name when that attribute is absent. A cache.db last accessed more than 30 minutes ago is
		/// deleted and recreated; for example, one accessed 45 minutes ago is removed. The open
		/// metadata cache is closed first so the file can be deleted.
		/// </summary>
		internal void EnsureMetadataFolder()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			Object[] asa = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			var productName = null as string;
			if (asa.Length > 0)
			{
				var attrib = asa[0] as AssemblyProductAttribute;
				if (attrib != null)
					productName = attrib.Product;
			}
			if (productName == null)
			{
				productName = assembly.GetName().Name;
			}
			string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelmeTro\\" + productName);
			var dir = new DirectoryInfo(directory);
			if (!dir.Exists)
			{
				try
				{
					dir.Create();
				}
				catch (Exception e)
				{
					throw new Exception("Unable to create the metadata which makes the design-time experience better. Detail: " + e.Message);
				}
			}
			string path = Path.Combine(directory, "cache.db");
			var fileInfo = new FileInfo(path);
			if (fileInfo.Exists && DateTime.Now.Subtract(fileInfo.LastAccessTime).TotalMinutes > 30)
			{
				if (metadataCache != null)
				{
					metadataCache.sr();
					metadataCache = null;
				}

				try
				{
					fileInfo.Delete();
				}
				catch (Exception e)
				{
					throw new Exception("Unable to create the metadata which makes the design-time experience better. Detail: " + e.Message);
				}
			}
			if (metadataCache == null)
			{
				metadataCache = new ty(tM.adv.sV(), "data source=file:" + path);
			}
			fileInfo = new FileInfo(path);
			// Touching the access time marks the file as fresh, so the 30-minute check measures
			// time since the last call.
			if (fileInfo.Exists)
			{
				fileInfo.LastAccessTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Rebuilds the metadata cache from discovery: table columns, then view columns (flag
		/// true), then procedure parameters. It does nothing when there is no metadata cache or
		/// when metadataCache.sw() is true. Names are collected before the columns are loaded.
		/// </summary>
		internal void RefreshMetadataCache()
		{
			if (metadataCache == null || metadataCache.sw())
			{
				return;
			}
			metadataCache.sC();
			ItemList<string> resources = new ItemList<string>();
			var tableSchema = this.GetTables(null);
			foreach (MelmeTro.RSBItem tItm in tableSchema)
			{
				resources.Add(SchemaHelper.GetTableName(tItm));
			}
			foreach (String res in resources)
			{
				var defs = this.GetInputItemsByName(res);
				metadataCache.M(res, false, defs);
			}
			resources = new ItemList<string>();
			var viewSchema = this.GetViews(null);
			foreach (MelmeTro.RSBItem tItm in viewSchema)
			{
				resources.Add(SchemaHelper.GetTableName(tItm));
			}
			foreach (String res in resources)
			{
				var defs = this.GetInputItemsByName(res);
				metadataCache.M(res, true, defs);
			}
			var reqCols = this.GetOutputItems();
			foreach (MelmeTro.RSBItem cItm in reqCols)
			{
				var cName = cItm.GetAttr(SchemaHelper.TableItemNameAttr);
				var defs = this.GetParameterItems(cName);
				metadataCache.y(cName, defs);
			}
		}

		public void SetTracing(bool enabled)
		{
			tracingEnabled = enabled;
		}

		public bool IsTracing()
		{
			bool retBool = tracingEnabled;
			return retBool;
		}

		/// <summary>
		/// Lists procedures, all of them when the name is empty or only the one matching
		/// procedureName.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetSchemaColumns(string procedureName)
		{
			ItemList<MelmeTro.RSBItem> retVal = new ItemList<MelmeTro.RSBItem>();
			ItemList<MelmeTro.RSBItem> tableSchema = this.ListSchemaObjects(SchemaObjectKind.GETALLPROCEDURES);
			for (int i = 0; i < tableSchema.ns(); i++)
			{
				string tableName = tableSchema.sj(i).GetAttr(SchemaHelper.TableItemNameAttr);
				if (DataUtils.ng(procedureName) || ReadModeOptions.su(procedureName, tableName))
				{
					MelmeTro.RSBItem rsbi = SchemaHelper.BuildProcedureItem(tableName);
					retVal.Add(rsbi);
				}
			}
			return retVal;
		}

		public ItemList<MelmeTro.RSBItem> GetParameterItems(string procedureName)
		{
			ItemList<MelmeTro.RSBItem> retVal = new ItemList<MelmeTro.RSBItem>();
			ItemList<MelmeTro.RSBItem> table = null;
			table = this.GetTableItems(procedureName);
			int ordinal = 0;
			for (int i = 0; i < table.ns(); i++)
			{
				MelmeTro.RSBItem data = table.sj(i);
				String dType = data.GetAttr("info:type").ToUpper();
				if (!dType.Equals("INPUT"))
				{
					continue;
				}
				String querycol = data.GetAttr("info:name");
				if (querycol != null && querycol.Contains("*"))
				{
					continue;
				}
				if (querycol == null)
				{
					querycol = data.GetAttr(SchemaHelper.ParameterNameAttr);
				}
				String origtype = data.GetAttr("xs:type");
				if (querycol != null)
				{
					MelmeTro.RSBItem newItem = ItemHelper.CreateMetaItem();
					newItem.SetAttr(SchemaHelper.SpIdAttr, "[" + procedureName + "][@" + querycol + "]");
					newItem.SetAttr(SchemaHelper.ParamProcedureNameAttr, procedureName);
					newItem.SetAttr(SchemaHelper.ParameterNameAttr, "@" + querycol);
					newItem.SetAttr(SchemaHelper.ParameterDataTypeAttr, origtype == null || origtype.Equals("") ? "string" : origtype);
					newItem.SetAttr(SchemaHelper.SystemDataTypeAttr, origtype == null || origtype.Equals("") ? "string" : origtype);
					newItem.SetAttr(SchemaHelper.ParameterDescriptionAttr, data.GetAttr("info:description"));
					newItem.SetAttr(SchemaHelper.ParameterDirectionAttr, SchemaHelper.InDirection);
					newItem.SetAttr(SchemaHelper.ParameterOrdinalAttr, string.Concat((object)ordinal++));
					newItem.SetAttr(SchemaHelper.ParameterScaleAttr, string.Concat((object)SchemaHelper.GetDefaultScale(newItem)));
					retVal.Add(newItem);
				}
			}
			return retVal;
		}

		/// <summary>
		/// A known procedure name is read from its .rsb script; any other value is run as a path
		/// through GetSchemaItemsByTable.
		/// </summary>
		public ItemList<MelmeTro.RSBItem> GetTableItems(string tableName)
		{
			ItemList<MelmeTro.RSBItem> retVal;
			ItemList<MelmeTro.RSBItem> sprocSchema = this.ListSchemaObjects(SchemaObjectKind.GETALLPROCEDURES);
			ItemList<String> tables = new ItemList<String>();
			for (int i = 0; i < sprocSchema.ns(); i++)
			{
				tables.Add(sprocSchema.sj(i).GetAttr(SchemaHelper.TableItemNameAttr).ToUpper());
			}
			if (tables.Contains(tableName.ToUpper()))
			{
				retVal = this.GetSchemaItems(tableName, false);
			}
			else
			{
				retVal = this.GetSchemaItemsByTable(tableName);
			}
			return retVal;
		}

		public bool IsQueryPassthrough()
		{
			bool qPass = this.ParseBool(this.GetProperty("QueryPassthrough"));
			return qPass;
		}

		/// <summary>
		/// Defaults to true when the property is absent.
		/// </summary>
		public bool IsNormalizeQuery()
		{
			var normalize = this.GetProperty("NormalizeQuery");
			bool cs;
			if (normalize == null || normalize.Length <= 0)
			{
				cs = true;
			}
			else
			{
				cs = this.ParseBool(normalize);
			}
			return cs;
		}

		/// <summary>
		/// An empty value or "invariant" gives the invariant culture. Other names go to
		/// CultureInfo.GetCultureInfo, which throws for an unknown culture.
		/// </summary>
		public CultureInfo GetCulture()
		{
			var culture = this.GetProperty(CultureKey);
			var retVal = CultureInfo.InvariantCulture;
			if (!String.IsNullOrEmpty(culture) && !culture.ToLowerInvariant().Equals("invariant"))
				retVal = CultureInfo.GetCultureInfo(culture);
			return retVal;
		}

		public bool IsAutoCache()
		{
			bool qPass = this.ParseBool(this.GetProperty("AutoCache"));
			return qPass;
		}

		public bool IsPreloadData()
		{
			bool qPass = this.ParseBool(this.GetProperty(PreloadDataKey));
			return qPass;
		}

		public string GetPreloadLocation()
		{
			string cs = this.GetProperty(PreloadDataLocationKey);
			return cs;
		}

		public bool IsConnectionOpen()
		{
			bool isOpened = isOpen;
			return isOpened;
		}

		/// <summary>
		/// Errors while logging are swallowed, so a bad log file setting cannot break the operation
		/// being logged.
		/// </summary>
		public void LogMessage(string message, int level)
		{
			try
			{
				nt.g(cacheKey, message, level, this.GetLogFile(), this.GetDefaultLocation(), this.GetVerbosity());
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Builds the main cache database from the provider, connection string and database type.
		/// It applies the same options as GetCacheOptions and links the database back to this
		/// connection.
		/// </summary>
		internal ty CreateCacheDatabase()
		{
			ty t = new ty(this.GetCacheProvider(), this.GetCacheConnection(), this.GetCacheDbType());
			Ln rsbOptions = this.GetCacheOptions();
			t.o(rsbOptions);
			t.afe = this;
			return t;
		}


	 }
}
