/*
 * Manages one connection to a script-driven data source, backed by a local cache database.
 * Settings sit in a key/value table with lowercased, whitespace-free keys, and nearly every method
 * reads its options from there. Initialize loads settings from several sources in a fixed order,
 * then builds the script command, cache writer, cache database and connection key. Schema calls
 * (GetCatalog, LoadColumns) check an in-memory ResultCache first, then an optional metadata table
 * in the cache database, and only then run a script through ExecuteQuery. Close runs the
 * disconnect script, releases the databases and command, and clears the settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using MelmeTro;

namespace FormulaEngine {
	public partial class CacheConnection : CacheBase, ICacheConnection {
		/// <summary>
		/// Cache database built by CreateCacheDb during Initialize, but only when a cache
		/// connection string could be resolved.
		/// </summary>
		internal DatabaseCache CacheDb;
		internal DatabaseCache ReadDb;
		/// <summary>
		/// Design-time metadata database managed by EnsureMetadataDb and filled by SyncMetadata.
		/// </summary>
		internal DatabaseCache DesignTimeDb;
		/// <summary>
		/// In-memory or file-backed SQLite database created on demand by CreateTempDatabase and
		/// closed in DisposeDatabases.
		/// </summary>
		internal DatabaseCache TempDb;
		internal CacheRegistry QueryCacheStore;
		/// <summary>
		/// Default cache file name ("cache.db"), appended to the cache location or the connection
		/// location when building the cache path.
		/// </summary>
		private string cacheFileName;
		/// <summary>
		/// Next-page state for paged queries; UpdatePaging sets it and ExecuteNextPage uses it;
		/// null means no further page.
		/// </summary>
		internal ItemInfo pagingState;
		private MetadataProvider metadataProvider;
		/// <summary>
		/// Script command that ExecuteQueryInternal runs; it is rebuilt by InitializeCacheLocation
		/// and disposed and cleared in DisposeDatabases.
		/// </summary>
		internal SolviTiaion command;
		/// <summary>
		/// Set by Initialize once every step has succeeded, cleared by ResetState.
		/// </summary>
		private bool isOpen;
		private bool cacheLoaded;
		private bool usesDefaultCacheLocation;
		/// <summary>
		/// Current item captured from the callback handler after each ExecuteQueryInternal run.
		/// </summary>
		private MelmeTro.RSBItem currentItem;
		/// <summary>
		/// Sorted, quoted settings string from BuildConnectionKey; it keys the shared schema caches
		/// and the query cache registry.
		/// </summary>
		private string connectionKey;
		private RecordSource eventSink;
		/// <summary>
		/// Connection settings keyed by lowercased names with whitespace removed; PutSetting
		/// normalizes keys, GetSetting only lowercases them.
		/// </summary>
		private GenericTable<string, string> settings;
		/// <summary>
		/// Rows stored by SetCachedResults and returned by GetResultsFor only when the requested
		/// table matches filterName.
		/// </summary>
		private ListWrapper<MelmeTro.RSBItem> cachedResults;
		/// <summary>
		/// Per-connection schema cache, used when the schema cache scope setting is not "global".
		/// </summary>
		internal ResultCache defaultCache;
		public string filterName;
		public QueryCacheItem queryState;
		public ResultSetItem AuxiliaryItemOne;
		public IndexedColumnItem AuxiliaryItemTwo;
		/// <summary>
		/// Row count above which a Query-mode result is flagged as partial; -1 turns the check off.
		/// </summary>
		public int RowThreshold;
		public bool IsPartialResult;
		/// <summary>
		/// Timestamp id shared by the cache event calls; WriteBeginTransaction sets it and
		/// WriteEndTransaction clears it after sending it.
		/// </summary>
		private string transactionId;
		private string enginePath;
		/// <summary>
		/// Lowercased type names read lazily from "ignoretypes"; null until ApplyIgnoreTypes first
		/// runs.
		/// </summary>
		private ListWrapper<string> ignoreTypes;
		/// <summary>
		/// -1 means the "maxprecision" setting has not been read yet; 0 after reading means no
		/// override.
		/// </summary>
		private int maxPrecision;
		private string engineFolder;
		public EngineProxy cacheWriter;
		/// <summary>
		/// Function bindings rebuilt by LoadSchemaFromSource, keyed by uppercased name.
		/// </summary>
		private GenericTable<string, FunctionBinding> functions;
		/// <summary>
		/// Constant column specs rebuilt by LoadSchemaFromSource, keyed by uppercased name.
		/// </summary>
		private GenericTable<string, ColumnSpec> constants;
		internal FunctionRegistry CustomFunctions;
		internal ColumnModeFlags EmptyValueModeSetting;
		internal ColumnModeFlags NullValueMode;
		internal string cacheKey;
		internal OAuthTokenManager throttle;
		private bool hasQueryGrouping;
		/// <summary>
		/// Query cache size from the "querycache" setting; -1 until set, and a registry store is
		/// attached only when it is positive.
		/// </summary>
		internal int queryCacheSize;
		/// <summary>
		/// Lifetime passed to ResultCache.IsExpired for schema caching; 0 or less turns schema
		/// caching off.
		/// </summary>
		internal int schemaCacheDuration;

		/// <summary>
		/// Returns a scale only for decimal, double and float columns, capped below the precision.
		/// For example, size "10" with scale "12" on a decimal gives "9", scale "2" stays "2", and
		/// any other type or a missing size or scale gives null.
		/// </summary>
		private string AdjustScale(string size, string scale, string dataType) {
			if (scale == null || scale.Equals("") || size == null || size.Equals("")) {
				return null;
			}

			dataType = dataType.ToLower();

			if (dataType.Equals("decimal") || dataType.Equals("double") || dataType.Equals("float")) {
				// Non-numeric size or scale values make the parse fail, and the failure is
				// reported as a schema configuration error rather than passed through.
				try {
					int scaleValue = MelmeTro.DortaRo.GetAsInt(scale);
					int precision = MelmeTro.DortaRo.GetAsInt(size);

					if (scaleValue > precision) {
						return (precision - 1).ToString();
					}

					return scale;
				} catch (System.Exception) {
					throw new MelmeTro.RSBException("InvalidConnectionProperty", "The scale and size (precision) should be numeric. Please check your schema.");
				}
			}

			return null;
		}

		/// <summary>
		/// Fills in a default size for string columns whose size is missing or not positive. It can
		/// also force a uniform precision on floating and decimal columns from the "maxprecision"
		/// setting.
		/// </summary>
		private string AdjustColumnSize(string size, string dataType) {
			string result = size;

			try {
				int parsed = 0;

				if (size != null && size.Length > 0) {
					// A size that is not an integer throws here and is swallowed below, so the
					// original size string is kept unchanged.
					parsed = int.Parse(result);
				}

				if (parsed <= 0 && TextHelper.EqualsIgnoreCase(dataType, "string")) {
					result = SchemaHelper.DefaultColumnSize;
				}
			} catch (System.Exception) {
			}

			// "maxprecision" is read only on the first call; maxPrecision then holds 0 (no
			// override) or the parsed value for the connection's lifetime.
			if (maxPrecision == -1) {
				string value = GetSetting("maxprecision");
				maxPrecision = 0;

				if (value != null && !value.Equals("")) {
					try {
						maxPrecision = MelmeTro.DortaRo.GetAsInt(value);
					} catch (System.Exception) {
						throw new MelmeTro.RSBException("InvalidConnectionProperty", "Incorrect value for the connection property Max Precision. It should be an integer. It was [" + value + "].");
					}
				}
			}

			// For example, with maxprecision=18 a decimal column of size "38" becomes "18", while
			// string columns keep their size.
			if (maxPrecision > 0) {
				dataType = dataType.ToLower();

				if (dataType.Equals("decimal") || dataType.Equals("double") || dataType.Equals("float")) {
					result = maxPrecision.ToString();
				}
			}

			return result;
		}

		/// <summary>
		/// Maps any data type listed in the "ignoretypes" setting to "string". The list is parsed
		/// once and the match ignores case, so "ignoretypes=Date, Time" turns "date" and "TIME"
		/// columns into strings.
		/// </summary>
		private string ApplyIgnoreTypes(string dataType) {
			string result = dataType;

			if (ignoreTypes == null) {
				ignoreTypes = new ListWrapper<string>();
				string value = GetSetting("ignoretypes");

				if (value != null && !value.Equals("")) {
					value = value.ToLower();

					try {
						string[] types = GeneralHelper.SplitTrimmed(value, ",");

						for (int i = 0; i < types.Length; i++) {
							ignoreTypes.Add(types[i]);
						}
					} catch (System.Exception) {
						throw new MelmeTro.RSBException("InvalidConnectionProperty", "Incorrect value for the connection property IgnoreTypes. It should be a comma separated string of types. It was [" + value + "].");
					}
				}
			}

			// Called per column, so the cached list avoids re-reading the setting; an empty list
			// leaves every type unchanged.
			if (ignoreTypes.GetCount() > 0 && ignoreTypes.Contains(dataType.ToLower())) {
				result = "string";
			}

			return result;
		}

		/// <summary>
		/// Returns the process-wide ResultCache for a connection key, replacing it when expired. A
		/// non-positive duration turns caching off and returns null.
		/// </summary>
		private static ResultCache GetSharedCache(string key, int duration) {
			if (duration <= 0) {
				return null;
			}

			string lowerKey = key.ToLower();

			// SyncLock serializes the lookup, replacement and sweep so that concurrent connections
			// with the same key share one cache object.
			lock (SyncLock) {
				ResultCache cache = ProviderCaches.Lookup(lowerKey);

				if (cache == null || cache.IsExpired(duration)) {
					cache = new ResultCache();
					ProviderCaches.Exchange(lowerKey, cache);
				}

				// Each call also evicts every other key's expired cache, so stale entries from
				// closed connections do not pile up.
				foreach (string existing in ProviderCaches.GetKeys()) {
					if (ProviderCaches.Lookup(existing).IsExpired(duration)) {
						ProviderCaches.TakeValue(existing);
					}
				}

				return cache;
			}
		}

		/// <summary>
		/// Picks the shared cache when the schema cache scope setting is "global" (the default),
		/// otherwise a cache private to this connection that is recreated once it expires.
		/// </summary>
		private ResultCache GetSchemaCache(string key, int duration) {
			if (duration <= 0) {
				return null;
			}

			string scope = this.GetSettingOrDefault(SchemaCacheScopeSetting, "global");

			if ("global".Equals(scope.ToLower())) {
				return GetSharedCache(key, duration);
			}

			if (defaultCache == null || defaultCache.IsExpired(duration)) {
				defaultCache = new ResultCache();
			}

			return defaultCache;
		}

		/// <summary>
		/// Cached column rows for a table in raw or formatted form, keyed by uppercased table name.
		/// The rows are cloned so callers can change them without altering the cached copy.
		/// </summary>
		private ListWrapper<MelmeTro.RSBItem> GetCachedColumns(string key, string table, MetadataProvider.LookupMode mode, int duration) {
			ListWrapper<MelmeTro.RSBItem> rows = null;
			ResultCache cache = this.GetSchemaCache(key, duration);

			if (cache == null) {
				return null;
			}

			if (mode == MetadataProvider.LookupMode.Raw) {
				rows = cache.RowsByAlias.Lookup(table.ToUpper());
			} else {
				rows = cache.RowsByTable.Lookup(table.ToUpper());
			}

			if (rows != null) {
				rows = SchemaHelper.CloneItems(rows);
			}

			return rows;
		}

		/// <summary>
		/// Cached catalog entry for a table or view, by uppercased name and lookup mode. Other
		/// kinds and empty names give null.
		/// </summary>
		private MelmeTro.RSBItem GetCachedItem(string key, string name, MetadataProvider.LookupMode mode, CatalogObjectKind kind, int duration) {
			if (name == null || name.Length == 0) {
				return null;
			}

			ResultCache cache = this.GetSchemaCache(key, duration);

			if (cache == null) {
				return null;
			}

			string upperName = name.ToUpper();
			MelmeTro.RSBItem item = null;

			if (kind == CatalogObjectKind.Table) {
				if (mode == MetadataProvider.LookupMode.Formatted) {
					item = cache.ItemByTable.Lookup(upperName);
				} else if (mode == MetadataProvider.LookupMode.Raw) {
					item = cache.ItemByAlias.Lookup(upperName);
				}
			} else if (kind == CatalogObjectKind.View) {
				if (mode == MetadataProvider.LookupMode.Formatted) {
					item = cache.ItemIndex.Lookup(upperName);
				} else if (mode == MetadataProvider.LookupMode.Raw) {
					item = cache.AliasItemIndex.Lookup(upperName);
				}
			}

			// Returns a fresh item carrying the cached attributes, so later SetAttr calls on the
			// result do not reach the cache.
			if (item != null) {
				MelmeTro.RSBItem copy = ItemFactory.CreateDefaultItem();
				ObjectTable attributes = ((FeedItem2)item).GetItemData().GetAttributes();
				((FeedItem2)copy).GetItemData().SetAttributes(attributes);
				item = copy;
			}

			return item;
		}

		/// <summary>
		/// Stores column rows for a table; empty input or a disabled cache is ignored, so an empty
		/// column list is never cached.
		/// </summary>
		private void PutCachedColumns(string key, string table, ListWrapper<MelmeTro.RSBItem> rows, MetadataProvider.LookupMode mode, int duration) {
			if (rows == null || rows.GetCount() == 0 || table == null || table.Length == 0 || duration <= 0) {
				return;
			}

			// The lock spans both getting and writing the cache, so a concurrent expiry
			// replacement cannot swap the cache between the two steps.
			lock (SyncLock) {
				ResultCache cache = this.GetSchemaCache(key, duration);

				if (cache == null) {
					return;
				}

				if (mode == MetadataProvider.LookupMode.Raw) {
					cache.RowsByAlias.Exchange(table.ToUpper(), rows);
				} else {
					cache.RowsByTable.Exchange(table.ToUpper(), rows);
				}
			}
		}

		/// <summary>
		/// Stores a catalog entry under the uppercased name in the dictionary matching kind and
		/// mode; null items, empty names and non-positive durations are skipped.
		/// </summary>
		private void PutCachedItem(string key, string name, MelmeTro.RSBItem item, MetadataProvider.LookupMode mode, CatalogObjectKind kind, int duration) {
			if (item == null || name.Length == 0 || duration <= 0) {
				return;
			}

			ResultCache cache = this.GetSchemaCache(key, duration);

			if (cache == null) {
				return;
			}

			// Locks the cache object itself rather than SyncLock, so writes to different caches do
			// not block each other.
			lock (cache) {
				string upperName = name.ToUpper();

				if (kind == CatalogObjectKind.Table) {
					if (mode == MetadataProvider.LookupMode.Formatted) {
						cache.ItemByTable.Exchange(upperName, item);
					} else if (mode == MetadataProvider.LookupMode.Raw) {
						cache.ItemByAlias.Exchange(upperName, item);
					}
				} else if (kind == CatalogObjectKind.View) {
					if (mode == MetadataProvider.LookupMode.Formatted) {
						cache.ItemIndex.Exchange(upperName, item);
					} else if (mode == MetadataProvider.LookupMode.Raw) {
						cache.AliasItemIndex.Exchange(upperName, item);
					}
				}
			}
		}

		/// <summary>
		/// Location setting with "~" paths mapped through the web host; never null, and an empty
		/// string when unset.
		/// </summary>
		public string GetLocation() {
			string location = GetSetting("location");
			location = ResolveVirtualPath(location);
			return location == null ? "" : location;
		}

		public string GetLogFile() {
			string logFile = GetSetting("logfile");
			logFile = ResolveVirtualPath(logFile);

			if (logFile == null) {
				return "";
			}

			return logFile;
		}

		/// <summary>
		/// Raw pseudo-column rules string, later passed to FilterSchemaItems.
		/// </summary>
		public string GetPseudoColumns() {
			return GetSetting("PseudoColumns");
		}

		/// <summary>
		/// Maps a virtual path through the ASP.NET HttpContext.Current.Server.MapPath method using
		/// reflection only, so there is no compile-time dependency on System.Web. It returns the
		/// path unchanged when the HttpContext type can't be resolved and null when there is no
		/// current context or server. Any failure also gives null.
		/// </summary>
		private string MapWebPath(string path) {
			try {
				Assembly webAssembly = Assembly.LoadWithPartialName("System.Web");
				byte[] token = webAssembly.GetName().GetPublicKeyToken();
				StringBuilder hex = new StringBuilder();

				// The public key token is written as lowercase hex to build the assembly-qualified
				// type name, together with the running CLR's major and minor version.
				for (int i = 0; i < token.Length; i++) {
					hex.Append(token[i].ToString("x2"));
				}

				string typeName = string.Concat("System.Web.HttpContext, System.Web, Version=", System.Environment.Version.Major, ".", System.Environment.Version.Minor, ".0.0, Culture=neutral, PublicKeyToken=", hex.ToString());
				Type contextType = Type.GetType(typeName);

				if (contextType == null) {
					return path;
				}

				PropertyInfo currentProperty = contextType.GetProperty("Current");
				object context = currentProperty.GetValue(null, null);

				if (context == null) {
					return null;
				}

				Type type = context.GetType();
				PropertyInfo serverProperty = type.GetProperty("Server");

				if (serverProperty == null) {
					return null;
				}

				object server = serverProperty.GetValue(context, null);

				if (server == null) {
					return null;
				}

				MethodInfo mapPath = server.GetType().GetMethod("MapPath");

				try {
					object mapped = mapPath.Invoke(server, new object[] { path });
					return mapped as string;
				} catch (System.Exception ex) {
					// The reflection wrapper is unwrapped so the real MapPath error is thrown, but
					// the outer catch still turns it into null.
					if (ex.InnerException != null) {
						throw ex.InnerException;
					}

					throw;
				}
			} catch (System.Exception) {
				return null;
			}
		}

		/// <summary>
		/// Only paths starting with "~" are mapped; if mapping yields null the original path is
		/// kept, so this never returns null for non-null input.
		/// </summary>
		private string ResolveVirtualPath(string path) {
			if (path == null || path.Length == 0) {
				return path;
			}

			if (path[0] == '~') {
				string mapped = this.MapWebPath(path);

				if (mapped != null) {
					path = mapped;
				}
			}

			return path;
		}

		internal string GetBaseFolder() {
			string location = this.GetLocation();

			if (location == null) {
				return Directory.GetCurrentDirectory();
			}

			return location;
		}

		/// <summary>
		/// Resolves a relative file path. Empty and rooted paths are returned as they are;
		/// otherwise it tries web mapping, then the current directory, then the executing
		/// assembly's folder as the last resort. Any exception gives null.
		/// </summary>
		internal string FindFilePath(string path, bool mustExist) {
			try {
				if (GeneralHelper.IsNullOrEmpty(path)) {
					return path;
				}

				if (GeneralHelper.IsRootedPath(path)) {
					return path;
				}

				string mapped = this.MapWebPath(path);

				if (mapped != null) {
					return mapped;
				}

				string fullPath = GeneralHelper.ResolvePath(Directory.GetCurrentDirectory(), path);

				// With mustExist the current-directory candidate is used only if the file is
				// valid; otherwise the IsKnReady check below still decides.
				if (mustExist && GeneralHelper.IsFileValid(fullPath)) {
					return fullPath;
				}

				if (GeneralHelper.IsKnReady(fullPath)) {
					return fullPath;
				}

				return Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString(), path);
			} catch (System.Exception) {
				return null;
			}
		}

		/// <summary>
		/// Builds the cache table options, first from the explicit identifier-case and primary-key
		/// settings, then from the comma-separated "cacheoptions" list, which can only switch flags
		/// on.
		/// </summary>
		private TableFlags BuildTableFlags() {
			TableFlags flags = new TableFlags();
			string uppercase = this.GetStoresUppercase();

			if (uppercase != null && uppercase.Length > 0) {
				flags.SetIsNew(this.ParseBool(uppercase));
			}

			string lowercase = this.GetStoresLowercase();

			if (lowercase != null && lowercase.Length > 0) {
				flags.SetIsLoaded(this.ParseBool(lowercase));
			}

			string enforceKeys = this.GetEnforcePrimaryKeys();

			// Only when the connection setting is absent or empty does the
			// ExcelDriverSettings.Options fallback get parsed.
			if (enforceKeys != null && enforceKeys.Length > 0) {
				flags.SetIsEnabled(this.ParseBool(enforceKeys));
			} else {
				enforceKeys = ExcelDriverSettings.Options.I("EnforcePrimaryKeys");

				if (enforceKeys != null && enforceKeys.Length > 0) {
					flags.SetIsEnabled(this.ParseBool(enforceKeys));
				}
			}

			string options = settings.Lookup("cacheoptions");

			if (options != null && options.Length > 0) {
				// Whitespace is stripped first so "AutoCommit, DropExisting" splits into exact
				// tokens; unknown tokens are ignored and matching ignores case.
				options = GeneralHelper.RegexReplace(options, "\\s+", "");
				string[] optionList = TextHelper.Split(options, ",");

				foreach (string option in optionList) {
					if (TextHelper.EqualsIgnoreCase(option, "AutoCommit")) {
						flags.SetIsReadOnly(true);
					} else if (TextHelper.EqualsIgnoreCase(option, "AlterSchema")) {
						flags.SetIsLocked(true);
					} else if (TextHelper.EqualsIgnoreCase(option, "WithTruncate")) {
						flags.SetIsDeleted(true);
					} else if (TextHelper.EqualsIgnoreCase(option, "DropExisting")) {
						flags.SetIsDirty(true);
					} else if (TextHelper.EqualsIgnoreCase(option, "EnforcePrimaryKeys")) {
						flags.SetIsEnabled(true);
					} else if (TextHelper.EqualsIgnoreCase(option, "ReplaceInvalidDatesWithNull")) {
						flags.SetIsValid(true);
					} else if (TextHelper.EqualsIgnoreCase(option, "StoresUppercaseIdentifiers")) {
						flags.SetIsNew(true);
					} else if (TextHelper.EqualsIgnoreCase(option, "StoresLowercaseIdentifiers")) {
						flags.SetIsLoaded(true);
					} else if (TextHelper.EqualsIgnoreCase(option, "ContinueOnError")) {
						flags.SetIsCached(true);
					}
				}
			}

			return flags;
		}

		public void SetLocation(string location) {
			this.PutSetting("Location", location);
		}

		public void SetSetting(string name, string value) {
			this.PutSetting(name, value);
		}

		/// <summary>
		/// Lowercases the name and removes all whitespace, so "Max Precision" and "maxprecision"
		/// land on the same key. A null value is ignored and any existing value is kept.
		/// </summary>
		public void PutSetting(string name, string value) {
			string key = name.ToLower();
			key = GeneralHelper.RegexReplace(key, "\\s+", "");

			if (settings == null) {
				settings = new GenericTable<string, string>();
			}

			if (value != null) {
				settings.Exchange(key, value);
			}
		}

		/// <summary>
		/// Lowercases but does not strip whitespace, so callers must pass names without spaces;
		/// missing keys give null.
		/// </summary>
		public string GetSetting(string name) {
			return settings.Lookup(name.ToLower());
		}

		/// <summary>
		/// Applies the connection-string fragments stored under "other" and then
		/// "applicationsettings", so values from the second override values from the first.
		/// </summary>
		public void ApplyDefaultSettings() {
			if (settings.ContainsKey("other")) {
				this.ApplySettingsFile(settings.Lookup("other"));
			}

			if (settings.ContainsKey("applicationsettings")) {
				this.ApplySettingsFile(settings.Lookup("applicationsettings"));
			}
		}

		/// <summary>
		/// Parses connection-string text and sends each entry through PutSetting, so the keys are
		/// normalized like any other setting.
		/// </summary>
		public void ApplySettingsFile(string text) {
			ObjectTable parsed = DataTypes.ParseConnectionString(text);
			ArrayListCursor keys = parsed.KeyList();

			while (keys.IsAtEnd()) {
				string key = (string)keys.NextItem();
				this.PutSetting(key, (string)parsed.Lookup(key));
			}
		}

		/// <summary>
		/// Loads extra settings from the file named by "runtimesettings". The file is trimmed and
		/// line breaks become ';', so "a=1\r\nb=2" parses as "a=1;b=2". A missing file throws.
		/// </summary>
		public void LoadRuntimeSettings() {
			string path = settings.Lookup("runtimesettings");

			if (path == null || path.Length == 0) {
				return;
			}

			FileEntry2 file = new FileEntry2(path);

			if (!file.ExistsOnDisk()) {
				throw new System.Exception("Loading runtime settings failed. The file specified does not exist. File: " + path + ".");
			}

			string text = GeneralHelper.ReadTextFile(path);
			int start = 0;

			while (start < text.Length && char.IsWhiteSpace(text[start])) {
				start++;
			}

			int end = text.Length - 1;

			while (end > start && char.IsWhiteSpace(text[end])) {
				end--;
			}

			// CRLF is turned into LF first so that each line break produces exactly one separator.
			text = TextHelper.Slice(text, start, end + 1).Replace("\r\n", "\n").Replace("\n", ";");
			ObjectTable parsed = DataTypes.ParseConnectionString(text);
			ArrayListCursor keys = parsed.KeyList();

			while (keys.IsAtEnd()) {
				string key = (string)keys.NextItem();
				this.SetSetting(key, (string)parsed.Lookup(key));
			}
		}

		/// <summary>
		/// Adds the declared default of every connect-script input as a setting, but only for names
		/// not already set, so explicit connection values win. A missing default is stored as an
		/// empty string.
		/// </summary>
		public void LoadDynamicProperties() {
			if (!ExcelDriverSettings.Options.f("HasDynamicProperty")) {
				return;
			}

			ListWrapper<MelmeTro.RSBItem> inputs = this.GetInputItems();

			using (ListWrapperEnumerator<MelmeTro.RSBItem> items = inputs.CreateEnumerator()) {
				while (items.MoveNext()) {
					MelmeTro.RSBItem item = items.Current;
					string name = item.GetAttr("info:name");

					if (name != null) {
						// Names get the same normalization as PutSetting so the ContainsKey check
						// matches user-supplied keys.
						name = GeneralHelper.RegexReplace(name.ToLower(), "\\s+", "");

						if (!settings.ContainsKey(name)) {
							string defaultValue = item.GetAttr("info:default");
							settings.Exchange(name, defaultValue == null ? "" : defaultValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the connect script's schema in info mode and keeps the items typed "input". The
		/// script may be a file under the location or an embedded table; if neither exists the
		/// result is empty.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> GetInputItems() {
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
			string script = string.Concat(SchemaHelper.ConnectProcedure, ".", SchemaHelper.RsdExtension);

			if (GeneralHelper.IsFileValid(GeneralHelper.ResolvePath(this.GetLocation(), script)) || SchemaHelper.TableExists(script.ToUpper())) {
				ListWrapper<MelmeTro.RSBItem> schema = this.GetSchemaItemsForTable(SchemaHelper.ConnectProcedure, true);

				using (ListWrapperEnumerator<MelmeTro.RSBItem> items = schema.CreateEnumerator()) {
					while (items.MoveNext()) {
						MelmeTro.RSBItem item = items.Current;
						string type = item.GetAttr("info:type");

						if (type != null && TextHelper.EqualsIgnoreCase(type, "input")) {
							result.Add(item);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Falls back to DefaultProvider (the SQLite assembly) when "cacheprovider" is unset.
		/// </summary>
		public string GetCacheProvider() {
			string provider = GetSetting("cacheprovider");

			if (provider != null && provider.Length > 0) {
				return provider;
			}

			return DefaultProvider;
		}

		/// <summary>
		/// For the default provider with no explicit "cacheconnection", builds a SQLite file data
		/// source from the cache location or a computed file name. For example, cachelocation
		/// "C:\cache" (an existing folder) gives "data source=file:C:\cache\cache.db". For other
		/// providers the setting is returned as it is, which may be null.
		/// </summary>
		public string GetCacheConnectionString() {
			string connection = GetSetting("cacheconnection");

			if (GeneralHelper.IsNullOrEmpty(connection) && this.GetCacheProvider().ToLower().Equals(DefaultProvider.ToLower())) {
				connection = GetCacheLocation();

				if (GeneralHelper.IsNullOrEmpty(connection)) {
					// The computed path is written back as "cachelocation" so later calls resolve
					// the same file.
					usesDefaultCacheLocation = true;
					connection = this.GetCacheFileName();
					this.PutSetting("cachelocation", connection);
				}

				if (Directory.Exists(connection)) {
					connection = connection + "\\" + cacheFileName;
				}

				connection = "data source=file:" + connection;
			}

			return connection;
		}

		/// <summary>
		/// Throws when a non-empty location does not resolve to an existing file or folder.
		/// </summary>
		private void ValidateLocation() {
			string location = this.GetLocation();

			if (!GeneralHelper.IsNullOrEmpty(location)) {
				string fullPath = GeneralHelper.GetFullPathSafe(location);

				if (!GeneralHelper.IsFileValid(fullPath)) {
					throw new System.Exception("The file or the folder provided in the connection string does not exist. Location = " + location);
				}
			}
		}

		/// <summary>
		/// Picks the SQLite cache file path. With a location it is the location plus cacheFileName;
		/// otherwise it is an assembly-named .db beside the binaries if that spot is writable, else
		/// the same name under a fixed folder in ApplicationData. It returns "" when even that
		/// fails.
		/// </summary>
		internal string GetCacheFileName() {
			this.ValidateLocation();
			string path = "";
			string location = this.GetLocation();
			string folder = GeneralHelper.GetFullPathSafe(location);

			if (!GeneralHelper.IsNullOrEmpty(folder)) {
				return GeneralHelper.ResolvePath(folder, cacheFileName);
			}

			string fileName = "cache.db";
			bool writable = false;
			bool existed = false;
			FileStream stream = null;

			try {
				Assembly assembly = Assembly.GetExecutingAssembly();
				fileName = assembly.GetName().Name + ".db";

				// Assemblies loaded from the GAC skip the probe and go straight to the
				// ApplicationData fallback.
				if (!assembly.GlobalAssemblyCache) {
					path = this.FindFilePath(fileName, true);
					existed = File.Exists(path);
					// Writability is probed by really opening the file; a file created only by
					// this probe is deleted again in the finally block.
					stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
					writable = true;
				}
			} catch (System.Exception) {
			} finally {
				if (stream != null) {
					stream.Close();

					try {
						if (!existed)
							File.Delete(path);
					} catch {
					}
				}
			}

			if (!writable) {
				try {
					string dataFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Fabrikam");
					path = Path.Combine(dataFolder, fileName);

					if (!Directory.Exists(dataFolder)) {
						Directory.CreateDirectory(dataFolder);
					}
				} catch (System.Exception) {
					path = "";
				}
			}

			return path;
		}

		public string GetCacheLocation() {
			string location = GetSetting("cachelocation");
			return ResolveVirtualPath(location);
		}

		/// <summary>
		/// Any value that fails to parse, including null, reads as false.
		/// </summary>
		private bool ParseBool(string value) {
			bool result = false;

			try {
				result = MelmeTro.DortaRo.GetAsBool(value);
			} catch (System.Exception) {
			}

			return result;
		}

		public bool IsCacheMetadataEnabled() {
			string value = settings.Lookup(CacheMetadataSetting);

			if (value != null && value.Length > 0) {
				return this.ParseBool(value);
			}

			return false;
		}

		/// <summary>
		/// Defaults to true when the setting is absent or empty.
		/// </summary>
		public bool IsMultipleSyncsEnabled() {
			string value = GetSetting(EnableMultipleSyncsSetting);
			bool result = true;

			if (value != null && value.Length > 0) {
				result = this.ParseBool(value);
			}

			return result;
		}

		public string GetStoresUppercase() {
			return settings.Lookup(StoresUppercaseSetting);
		}

		public string GetStoresLowercase() {
			return settings.Lookup(StoresLowercaseSetting);
		}

		public string GetEnforcePrimaryKeys() {
			return settings.Lookup(EnforcePrimaryKeysSetting);
		}

		public bool IsOffline() {
			return this.ParseBool(GetSetting("offline"));
		}

		internal ListWrapper<MelmeTro.RSBItem> GetTableItems(string table) {
			return this.GetColumnItems(table);
		}

		/// <summary>
		/// Defaults to 1 when unset; GeneralHelper.ParseIntOr also falls back to 1 for non-numeric
		/// text.
		/// </summary>
		public int GetVerbosity() {
			int verbosity = 1;

			try {
				string value = GetSetting("verbosity");

				if (value != null && !value.Equals("")) {
					verbosity = GeneralHelper.ParseIntOr(value, 1);
				}
			} catch (MelmeTro.RSBException) {
				verbosity = 1;
			}

			return verbosity;
		}

		/// <summary>
		/// Sets every field to its "not yet initialized" value; maxPrecision -1 and ignoreTypes
		/// null make their settings load lazily, and cacheKey gets a fresh id that identifies this
		/// instance in the log and the connection pool.
		/// </summary>
		public CacheConnection() {
			this.CacheDb = null;
			this.ReadDb = null;
			this.DesignTimeDb = null;
			this.TempDb = null;
			this.Processor = null;
			this.QueryCacheStore = null;
			this.cacheFileName = "cache.db";
			this.pagingState = null;
			this.metadataProvider = null;
			this.isOpen = false;
			this.cacheLoaded = false;
			this.usesDefaultCacheLocation = false;
			this.currentItem = null;
			this.connectionKey = "";
			this.eventSink = null;
			this.settings = new GenericTable<string, string>();
			this.cachedResults = null;
			this.defaultCache = new ResultCache();
			this.filterName = null;
			this.RowThreshold = -1;
			this.IsPartialResult = false;
			this.transactionId = "";
			this.enginePath = null;
			this.ignoreTypes = null;
			this.maxPrecision = -1;
			this.engineFolder = null;
			this.functions = new GenericTable<string, FunctionBinding>();
			this.constants = new GenericTable<string, ColumnSpec>();
			this.CustomFunctions = null;
			this.EmptyValueModeSetting = ColumnModeFlags.EmptyDefault;
			this.NullValueMode = ColumnModeFlags.NullDefault;
			this.cacheKey = IdGenerator.NewId();
			this.throttle = null;
			this.hasQueryGrouping = false;
			this.queryCacheSize = -1;
			this.schemaCacheDuration = 3600;
		}

		/// <summary>
		/// Builds the command from engineFolder; cacheWriter gets its own engine only when both
		/// engine path and folder are given, otherwise it wraps the same command.
		/// InitializeCacheLocation replaces both during Initialize.
		/// </summary>
		public CacheConnection(string location, string enginePath, string engineFolder) : this() {
			this.enginePath = enginePath;
			this.engineFolder = engineFolder;
			SetLocation(location);
			command = new SolviTiaion(null, engineFolder);

			if (enginePath == null || engineFolder == null) {
				cacheWriter = new EngineProxy(command);
			} else {
				cacheWriter = new EngineProxy(enginePath, engineFolder);
			}
		}

		public ListWrapper<MelmeTro.RSBItem> GetTableSchema(string table) {
			return this.GetTableSchemaFiltered(table, this.GetPseudoColumns());
		}

		public ListWrapper<MelmeTro.RSBItem> GetTableSchemaFiltered(string table, string rules) {
			ListWrapper<MelmeTro.RSBItem> items = this.GetSchemaItemsForTable(table, true);
			return this.FilterSchemaItems(table, items, rules);
		}

		/// <summary>
		/// Turns script schema items into column items. OUTPUT and DATA items are kept, and INPUT
		/// items only when the rules restrict that column. Wildcard names are dropped unless rules
		/// is "*=*". A trailing "#" marks a list column, so "Tags#" becomes "Tags" with islist
		/// "true". Ordinals count only kept columns.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> FilterSchemaItems(string table, ListWrapper<MelmeTro.RSBItem> items, string rules) {
			ListWrapper<ColumnRule> columnRules = SchemaHelper.FilterRulesByTable(rules, table);
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
			int ordinal = 0;

			for (int i = 0; i < items.GetCount(); i++) {
				string isList = "false";
				MelmeTro.RSBItem item = items.ElementAt(i);
				// Assumes every item carries info:type; a null would throw here.
				string type = item.GetAttr("info:type").ToUpper();

				if (!(type.Equals("OUTPUT") || type.Equals("DATA"))) {
					if (!(type.Equals("INPUT") && SchemaHelper.IsColumnRestricted(columnRules, item))) {
						continue;
					}
				}

				string name = item.GetAttr("info:name");

				if (name.Contains("*") && !"*=*".Equals(rules)) {
					continue;
				}

				if (name.EndsWith("#")) {
					name = TextHelper.Slice(name, 0, name.Length - 1);
					isList = "true";
				}

				string dataType = item.GetAttr("info:datatype");

				// A missing datatype defaults to "string" before the ignore-types, size and scale
				// adjustments run.
				if (dataType == null || dataType.Equals("")) {
					dataType = "string";
				}

				dataType = this.ApplyIgnoreTypes(dataType);
				bool isKey = GeneralHelper.ParseBoolOr(item.GetAttr("info:iskey"), false);
				bool isReadOnly = GeneralHelper.ParseBoolOr(item.GetAttr("info:isreadonly"), false);
				string isNullable = item.GetAttr("info:isnullable");
				string description = item.GetAttr("info:description");

				if (description == null || description.Length == 0) {
					description = name;
				}

				string properties = item.GetAttr("info:properties");
				string size = item.GetAttr("info:columnsize");
				// The size is adjusted before the scale, because AdjustScale caps the scale using
				// the adjusted precision.
				size = AdjustColumnSize(size, dataType);
				string scale = item.GetAttr("info:scale");
				scale = this.AdjustScale(size, scale, dataType);
				MelmeTro.RSBItem column = SchemaHelper.CreateColumnItem(table, name, size, ordinal++, dataType, isKey, isReadOnly, isNullable, description, properties, scale);
				column.SetAttr("islist", isList);
				column.SetAttr("info:type", type);
				string other = item.GetAttr("info:other");

				if (other != null) {
					column.SetAttr("other", other);
				}

				string alias = item.GetAttr("info:alias");

				if (alias != null) {
					column.SetAttr("alias", alias);
				}

				string required = item.GetAttr("info:required");

				if (required != null) {
					column.SetAttr("info:required", required);
				}

				string reference = item.GetAttr("info:reference");

				if (reference != null) {
					column.SetAttr("reference", reference);
				}

				// Every "other:*" attribute is copied across under its full name.
				string[] extraAttributes = item.ListAttrs("other:*");

				for (int j = 0; j < extraAttributes.Length; j++) {
					column.SetAttr(extraAttributes[j], item.GetAttr(extraAttributes[j]));
				}

				result.Add(column);
			}

			return result;
		}

		public ListWrapper<MelmeTro.RSBItem> GetAllSchemaItems() {
			return ListCatalogObjects(CatalogObjectKind.Procedure);
		}

		public ListWrapper<MelmeTro.RSBItem> GetSchemaItemsForTable(string table, bool isSchema) {
			ObjectTable parameters = new ObjectTable();
			parameters.Exchange("@info", "1");
			string path = this.GetCacheFilePath(table, isSchema);
			return ItemFactory.ToItemList(this.ExecuteQuery(path, parameters, 1, ExecutionMode.Info));
		}

		public ListWrapper<MelmeTro.RSBItem> GetSchemaForTable(string path) {
			ObjectTable parameters = new ObjectTable();
			parameters.Exchange("@info", "1");
			return ItemFactory.ToItemList(this.ExecuteQuery(path, parameters, 1, ExecutionMode.Info));
		}

		/// <summary>
		/// Returns the script path for a table. usedSysTable is a one-element out flag, set to true
		/// when a schema request falls back to the location's system data table script because no
		/// table script exists.
		/// </summary>
		public string GetSchemaFileName(string table, bool isSchema, bool[] usedSysTable) {
			string fileName = table + "." + SchemaHelper.RsdExtension;
			string path = GeneralHelper.ResolvePath(this.GetLocation(), fileName);
			bool exists = new FileEntry2(path).ExistsOnDisk() || SchemaHelper.TableExists(fileName);

			if (!exists && isSchema && SchemaHelper.HasSysDataTable(this.GetLocation())) {
				usedSysTable[0] = true;
				return GeneralHelper.ResolvePath(this.GetLocation(), SchemaHelper.SysDataTable + "." + SchemaHelper.RsdExtension);
			}

			usedSysTable[0] = false;
			return this.GetCacheFilePath(table, isSchema);
		}

		/// <summary>
		/// Rebuilds the function and constant tables from the query's column mappings. The mappings
		/// come from p() when present, otherwise from c().agd; entries are keyed by uppercased
		/// name, so later lookups ignore case.
		/// </summary>
		public void LoadSchemaFromSource(NameResolver query) {
			functions.Clear();
			constants.Clear();
			ListWrapper<ColumnMapping> mappings = null;

			if (query.p() != null) {
				mappings = query.p().afo;
			} else if (query.c() != null && query.c().agd != null) {
				mappings = query.c().agd.afo;
			}

			if (mappings != null) {
				using (ListWrapperEnumerator<ColumnMapping> items = mappings.CreateEnumerator()) {
					while (items.MoveNext()) {
						ColumnMapping mapping = items.Current;

						if (mapping is FunctionCall) {
							functions.Exchange(mapping.f.ToUpper(), FunctionBinding.Create((FunctionCall)mapping, CustomFunctions));
						} else if (mapping.U == ColumnRole.Constant) {
							constants.Exchange(mapping.f.ToUpper(), mapping.agg);
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks up a binding stored by LoadSchemaFromSource, ignoring case; returns null when none
		/// exists.
		/// </summary>
		public FunctionBinding GetTableInfo(string name) {
			string key = name.ToUpper();

			if (functions.ContainsKey(key)) {
				return functions.Lookup(key);
			}

			return null;
		}

		public ColumnSpec GetViewInfo(string name) {
			string key = name.ToUpper();

			if (constants.ContainsKey(key)) {
				return constants.Lookup(key);
			}

			return null;
		}

		/// <summary>
		/// Adds ".rsd" for schema or ".rsb" for script when the name has no extension, so
		/// "Accounts" becomes location + "/Accounts.rsd"; dotted names are kept as they are.
		/// </summary>
		public string GetCacheFilePath(string name, bool isSchema) {
			if (name.IndexOf('.') < 0) {
				return CombinePath(this.GetLocation(), name) + (isSchema ? ".rsd" : ".rsb");
			}

			return CombinePath(this.GetLocation(), name);
		}

		/// <summary>
		/// Joins with "/" after trimming one trailing slash and the literal "db.torratia" suffix
		/// from the base. A name starting with "/" is appended directly, and an empty base returns
		/// the name alone.
		/// </summary>
		public static string CombinePath(string basePath, string name) {
			if (basePath.EndsWith("/")) {
				basePath = TextHelper.Slice(basePath, 0, basePath.Length - 1);
			}

			if (basePath.EndsWith("db.torratia")) {
				basePath = TextHelper.Slice(basePath, 0, basePath.Length - "db.torratia".Length);
			}

			if (name.StartsWith("/")) {
				return basePath + name;
			}

			if (!GeneralHelper.IsNullOrEmpty(basePath)) {
				return basePath + "/" + name;
			}

			return name;
		}

		/// <summary>
		/// Chooses the assembly folder for the script command: the location when it holds DLLs,
		/// else its "bin" subfolder when that holds DLLs, else null. It then rebuilds command and
		/// cacheWriter the same way the constructor does.
		/// </summary>
		internal void InitializeCacheLocation() {
			string assemblyFolder = null;

			try {
				string folder = GeneralHelper.GetFullPathSafe(this.GetLocation());

				if (!GeneralHelper.IsNullOrEmpty(folder)) {
					string binFolder = GeneralHelper.ResolvePath(folder, "bin");

					if (GeneralHelper.GetFilePaths(folder, "*.dll").Length != 0) {
						assemblyFolder = folder;
					} else if (GeneralHelper.IsKnReady(binFolder) && GeneralHelper.GetFilePaths(binFolder, "*.dll").Length != 0) {
						assemblyFolder = binFolder;
					}
				}
			} catch (System.Exception) {
			}

			command = new SolviTiaion(null, assemblyFolder);

			if (enginePath == null || engineFolder == null) {
				cacheWriter = new EngineProxy(command);
			} else {
				cacheWriter = new EngineProxy(enginePath, engineFolder);
			}
		}

		/// <summary>
		/// When cache events are on and cache_begin.rsb exists under the location, sends the table
		/// name, a new timestamp transaction id, the truncate flag and indexed colName/colType
		/// pairs to that script.
		/// </summary>
		public void WriteBeginTransaction(string table, TableSchemaBuilder schema, bool truncate) {
			if (!this.AreCacheEventsEnabled()) {
				return;
			}

			// The id is kept in transactionId so the insert, delete and end events of the same
			// load share it.
			transactionId = DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
			string script = this.GetCacheFilePath("cache_begin.rsb", false);

			if (!GeneralHelper.IsFileValid(script)) {
				return;
			}

			MelmeTro.RSBItem input = cacheWriter.CreateItem();
			input.SetAttr("tableName", table);
			input.SetAttr("transactionid", transactionId);
			input.SetAttr("truncate", truncate ? "true" : "false");

			for (int i = 0; i < schema.Columns.GetCount(); i++) {
				ColumnItem column = schema.Columns.ElementAt(i);
				input.SetAttr("colName", column.GetDisplayName(), i);
				input.SetAttr("colType", column.GetDataType(), i);
			}

			cacheWriter.SetInput(input);
			cacheWriter.Call(script);
		}

		/// <summary>
		/// Reports success or failure to cache_end.rsb and then clears the transaction id.
		/// </summary>
		public void WriteEndTransaction(string table, bool success) {
			if (!this.AreCacheEventsEnabled()) {
				return;
			}

			string script = this.GetCacheFilePath("cache_end.rsb", false);

			if (!GeneralHelper.IsFileValid(script)) {
				return;
			}

			MelmeTro.RSBItem input = cacheWriter.CreateItem();
			input.SetAttr("tableName", table);
			input.SetAttr("transactionid", transactionId);
			input.SetAttr("state", success ? "success" : "fail");
			transactionId = "";
			cacheWriter.SetInput(input);
			cacheWriter.Call(script);
		}

		/// <summary>
		/// Sends one row to cache_insert.rsb as indexed name/type/value attributes, with colIsNull
		/// so that a null value can be told apart from an empty string.
		/// </summary>
		public void WriteInsert(string table, ResultSchema row) {
			if (!this.AreCacheEventsEnabled()) {
				return;
			}

			string script = this.GetCacheFilePath("cache_insert.rsb", false);

			if (!GeneralHelper.IsFileValid(script)) {
				return;
			}

			MelmeTro.RSBItem input = cacheWriter.CreateItem();
			input.SetAttr("tableName", table);
			input.SetAttr("transactionid", transactionId);
			DataTable schemaTable = row.M();

			for (int i = 0; i < schemaTable.Rows.Count; i++) {
				DataRow column = schemaTable.Rows[i];
				input.SetAttr("colName", column[SchemaHelper.ColumnNameAttr] as string, i);
				input.SetAttr("colType", DataTypes.GetTypeName(column[SchemaHelper.SystemDataTypeAttr] as Type), i);
				object value = row.U(i);
				input.SetAttr("colValue", string.Concat(value), i);
				input.SetAttr("colIsNull", (value == null).ToString(), i);
			}

			cacheWriter.SetInput(input);
			cacheWriter.Call(script);
		}

		/// <summary>
		/// Sends the deleted row's columns to cache_delete.rsb; null values are sent as empty
		/// strings, with no null flag.
		/// </summary>
		public void WriteDelete(string table, ResultSchema row) {
			if (!this.AreCacheEventsEnabled()) {
				return;
			}

			string script = this.GetCacheFilePath("cache_delete.rsb", false);

			if (!GeneralHelper.IsFileValid(script)) {
				return;
			}

			MelmeTro.RSBItem input = cacheWriter.CreateItem();
			input.SetAttr("tableName", table);
			input.SetAttr("transactionid", transactionId);

			for (int i = 0; i < row.M().Rows.Count; i++) {
				DataRow column = row.M().Rows[i];
				input.SetAttr("colName", column["ColumnName"].ToString(), i);
				input.SetAttr("colType", DataTypes.GetTypeName((Type)column["SystemDataType"]), i);
				object value = row.U(i);
				input.SetAttr("colValue", value == null ? "" : value.ToString(), i);
			}

			cacheWriter.SetInput(input);
			cacheWriter.Call(script);
		}

		/// <summary>
		/// Sends a log message to cache_info.rsb whenever that script exists, without checking the
		/// cache events setting. Kind 1 is info, 2 error, 3 statement and 4 warning; any other kind
		/// leaves "type" unset.
		/// </summary>
		public void WriteInfo(int kind, string message) {
			// The writer is reset first so input from an earlier event does not leak into this
			// one.
			cacheWriter.Reset();
			string script = this.GetCacheFilePath("cache_info.rsb", false);

			if (!GeneralHelper.IsFileValid(script)) {
				return;
			}

			MelmeTro.RSBItem input = cacheWriter.CreateItem();
			input.SetAttr("transactionId", transactionId);

			switch (kind) {
			case 1:
				input.SetAttr("type", "info");
				break;
			case 2:
				input.SetAttr("type", "error");
				break;
			case 4:
				input.SetAttr("type", "warning");
				break;
			case 3:
				input.SetAttr("type", "statement");
				break;
			}

			input.SetAttr("description", message);
			cacheWriter.SetInput(input);
			cacheWriter.Call(script);
		}

		/// <summary>
		/// True when the extension ignores case and equals ".rsd".
		/// </summary>
		protected internal bool IsDataFile(string path) {
			return this.GetLowerExtension(path).Equals(".rsd");
		}

		public ListWrapper<MelmeTro.RSBItem> GetProcedures(string pattern) {
			return GetCatalog(CatalogObjectKind.View, pattern, false);
		}

		public ListWrapper<MelmeTro.RSBItem> GetViews(string pattern) {
			return GetCatalog(CatalogObjectKind.Table, pattern, false);
		}

		/// <summary>
		/// Runs the connect script in Connect mode, which passes every setting as a parameter. It
		/// does nothing when a Processor is attached and throws when no connect script exists.
		/// </summary>
		public void TestConnection() {
			if (Processor != null) {
				return;
			}

			string script = string.Concat(SchemaHelper.ConnectProcedure, ".", SchemaHelper.RsdExtension);

			if (GeneralHelper.IsFileValid(GeneralHelper.ResolvePath(this.GetLocation(), script)) || SchemaHelper.TableExists(script.ToUpper())) {
				string path = GeneralHelper.ResolvePath(this.GetLocation(), script);
				this.ExecuteQuery(path, null, 0, ExecutionMode.Connect);
			} else {
				throw new System.Exception("This provider does not support testing connections.");
			}
		}

		private string GetLowerExtension(string path) {
			string extension = this.GetExtension(path);
			return extension != null ? extension.ToLower() : extension;
		}

		/// <summary>
		/// Returns the extension with its dot from the last "."; for example "a.b.RSD" gives
		/// ".RSD", a name without a dot gives "" and null gives null.
		/// </summary>
		private string GetExtension(string path) {
			if (path == null) {
				return null;
			}

			int index = path.LastIndexOf(".");

			if (index == -1) {
				return "";
			}

			return TextHelper.Slice(path, index, path.Length);
		}

		/// <summary>
		/// Turns an unparsable enablecacheevents value into false instead of an error.
		/// </summary>
		private bool AreCacheEventsEnabled() {
			bool enabled = false;

			try {
				enabled = this.GetBoolSetting(EnableCacheEventsSetting, false);
			} catch (System.Exception) {
			}

			return enabled;
		}

		/// <summary>
		/// Empty or missing values give the default; other values go through DortaRo.GetAsBool,
		/// which may throw.
		/// </summary>
		private bool GetBoolSetting(string name, bool defaultValue) {
			string value = settings.Lookup(name.ToLower());
			return value == null || value.Length <= 0 ? defaultValue : MelmeTro.DortaRo.GetAsBool(value);
		}

		/// <summary>
		/// Only a missing key gives the default; an empty string counts as set.
		/// </summary>
		public string GetSettingOrDefault(string name, string defaultValue) {
			string value = settings.Lookup(name.ToLower());
			return value == null ? defaultValue : value;
		}

		public ListWrapper<string> GetSettingKeys() {
			ListWrapper<string> keys = new ListWrapper<string>();
			ArrayListCursor cursor = settings.KeyList();

			while (cursor.IsAtEnd()) {
				string key = (string)cursor.NextItem();
				keys.Add(key);
			}

			return keys;
		}

		/// <summary>
		/// Makes sure an OAuth access token is available before running a script, except in Info
		/// mode and in Schema mode unless UseOAuthForSchemaQuery is on. For example, a Schema call
		/// with that option off skips the token, while Query and Connect calls fetch it whenever
		/// OAuth is enabled.
		/// </summary>
		public ObjectList3 ExecuteQuery(string path, ObjectTable parameters, int method, ExecutionMode mode) {
			bool oauthForSchema = ExcelDriverSettings.Options.f("UseOAuthForSchemaQuery");
			bool isSchema = mode == ExecutionMode.Schema;
			bool isInfo = mode == ExecutionMode.Info;
			bool skipOAuth = isInfo || isSchema && !oauthForSchema;

			if (throttle != null && throttle.IsOAuthEnabled() && !skipOAuth) {
				throttle.EnsureAccessToken();
			}

			return this.ExecuteQueryInternal(path, parameters, method, mode);
		}

		/// <summary>
		/// Runs one script and collects its output items. The steps are: prepare the command and
		/// callback; add the connection's basic items; map method to an HTTP verb; copy "pseudo:"
		/// settings; apply query filters and column definitions; run the script from disk, from the
		/// location or as an embedded system script. The command is reset at both the start and the
		/// end, so state never carries over between calls.
		/// </summary>
		internal ObjectList3 ExecuteQueryInternal(string path, ObjectTable parameters, int method, ExecutionMode mode) {
			if (parameters == null) {
				parameters = new ObjectTable();
			}

			// Lazily initializes the whole connection when no command exists yet.
			if (command == null) {
				this.Initialize();
			}

			command.Reset();
			((ScriptContext)command.GetContext()).GetHost().OutputOptions.aku = true;
			((ScriptContext)command.GetContext()).GetHost().OutputOptions.akv = true;
			bool infoOnly = false;

			// The "@info" marker makes the callback handler collect schema info instead of data
			// rows.
			if (parameters.Contains("@info")) {
				infoOnly = true;
			}

			ItemCallbackHandler handler = new ItemCallbackHandler(command.GetContext(), infoOnly);
			command.SetCallback(handler);

			if (settings != null) {
				// Connect mode passes every connection setting to the script as a parameter.
				if (mode == ExecutionMode.Connect) {
					MelmeTro.RSBItem created = command.CreateItem();
					created.CopyFrom(command.GetInputItem());
					ArrayListCursor keys = settings.KeyList();

					while (keys.IsAtEnd()) {
						string key = (string)keys.NextItem();
						parameters.Exchange(key, settings.Lookup(key));
					}
				}

				// The array is sized to one CachedRowItem plus each optional item present. For
				// example, with queryState and AuxiliaryItemTwo set, count is 3 and the items are
				// [CachedRowItem, queryState, AuxiliaryItemTwo]. The counting and filling blocks
				// must test the same fields.
				int count = 1;

				if (queryState != null) {
					NameResolver query = queryState.GetQuery();

					if (query.MU() != null) {
						hasQueryGrouping = true;
					}

					count++;
				}

				if (AuxiliaryItemOne != null) {
					count++;
				}

				if (AuxiliaryItemTwo != null) {
					count++;
				}

				MelmeTro.RSBBasicItem[] items = new MelmeTro.RSBBasicItem[count];
				count = 0;
				items[count++] = new CachedRowItem(this);

				if (queryState != null) {
					items[count++] = queryState;
				}

				if (AuxiliaryItemOne != null) {
					items[count++] = AuxiliaryItemOne;
				}

				if (AuxiliaryItemTwo != null) {
					items[count++] = AuxiliaryItemTwo;
				}

				command.AddBasicItems(items);
			}

			// Method codes 0 to 4 map to GET, POST, MERGE, DELETE and GETDELETED; any other code
			// leaves "@x-http-method" unset.
			switch (method) {
			case 0:
				parameters.Exchange("@x-http-method", "GET");
				break;
			case 1:
				parameters.Exchange("@x-http-method", "POST");
				break;
			case 2:
				parameters.Exchange("@x-http-method", "MERGE");
				break;
			case 3:
				parameters.Exchange("@x-http-method", "DELETE");
				break;
			case 4:
				parameters.Exchange("@x-http-method", "GETDELETED");
				break;
			}

			command.SetParameters(parameters);
			ArrayListCursor settingKeys = settings.KeyList();
			((FeedItem2)command.GetInputItem()).SetWritable(true);

			while (settingKeys.IsAtEnd()) {
				string key = (string)settingKeys.NextItem();

				// A setting "pseudo:region" becomes the input attribute "region", so pseudo-column
				// values reach the script.
				if (key.ToLower().StartsWith("pseudo:")) {
					string name = TextHelper.Tail(key, "pseudo:".Length);
					command.GetInputItem().SetAttr(name, settings.Lookup(key));
				}
			}

			if (mode == ExecutionMode.Query && queryState != null) {
				NameResolver query = queryState.GetQuery();

				if (query.p() != null && query.p().afq != null) {
					// A filter that evaluates to false returns an empty result without running the
					// script; true drops the filter; anything else replaces it with the reduced
					// condition.
					object evaluated = query.p().afq.V();

					if (evaluated.Equals(false)) {
						return new ObjectList3();
					}

					if (evaluated.Equals(true)) {
						query.p().afq = null;
					} else {
						query.p().afq = (Condition)evaluated;
					}
				}

				if (query.x() != null) {
					MelmeTro.RSBItem input = command.GetInputItem();
					((FeedItem2)input).SetWritable(true);

					// Column definitions go out as "#"-suffixed attributes, one per column, in the
					// order of the definition list.
					using (ListWrapperEnumerator<ColumnDefinition> columns = query.x().U.CreateEnumerator()) {
						while (columns.MoveNext()) {
							ColumnDefinition column = columns.Current;
							input.SetAttr("columnname#", column.agh);
							input.SetAttr("datatype#", column.f);
							input.SetAttr("rsbdatatype#", column.D());
							input.SetAttr("iskey#", string.Concat(column.agj));
							input.SetAttr("columnsize#", column.M ?? "");
							input.SetAttr("isnullable#", string.Concat(column.agi));
							input.SetAttr("columndefault#", column.w ?? "");
							input.SetAttr("autoincrement#", string.Concat(column.agk));
						}
					}
				}
			}

			// Default mode and paths that exist on disk run directly. Otherwise the file name is
			// looked up under the location, and then as an embedded system script; if neither
			// exists, the call fails with "Invalid object name".
			if (mode == ExecutionMode.Default || new FileEntry2(path).ExistsOnDisk()) {
				command.Call(path);
			} else {
				string baseFolder = this.FindFilePath(this.GetLocation(), false);
				string fileName = GeneralHelper.GetFileNameFromService(command.GetContext(), path);
				string objectName = GeneralHelper.GetFileNameWithoutExtension(command.GetContext(), path);
				string fullPath = GeneralHelper.ResolvePath(baseFolder, fileName);

				if (GeneralHelper.IsFileValid(fullPath)) {
					command.Call(fullPath);
				} else {
					string script = SystemScripts.GetScript(fileName.ToUpper());

					if (GeneralHelper.IsNullOrEmpty(script)) {
						throw new System.Exception(GeneralHelper.FormatWith("Invalid object name '{0}'.", new string[] { objectName }));
					}

					MelmeTro.RSBContext context = command.GetContext();
					FeedContext host = ((ScriptContext)context).GetHost();
					ScriptParser parser = new ScriptParser(null);
					host.GetOutputOptions().akt = true;
					host.GetOutputOptions().g = this.GetLocation();
					parser.ParseScript(baseFolder, fileName, script, null, null);
					parser.Execute(host);
				}
			}

			currentItem = handler.GetCurrentItem();
			ObjectList3 results = handler.GetItems();
			handler.Release();
			command.Reset();
			IsPartialResult = false;

			// For example, RowThreshold 100 and 150 returned rows in Query mode set
			// IsPartialResult; other modes always leave it false.
			if (RowThreshold != -1 && results.CountItems() > RowThreshold && mode == ExecutionMode.Query) {
				IsPartialResult = true;
			}

			return results;
		}

		public void ResetPaging() {
			pagingState = null;
		}

		/// <summary>
		/// Builds a stable identity string from the settings. Keys are sorted, empty values and the
		/// connection object are skipped, "_" keys are left out unless includePrivate is set, and
		/// values are double-quoted with quotes doubled. For example, user=a"b gives user="a""b".
		/// Because of the sorting, the same settings in any order give the same key.
		/// </summary>
		internal string BuildConnectionKey(bool includePrivate) {
			StringBuilder builder = new StringBuilder();
			ObjectList3 keys = new ObjectList3();
			ArrayListCursor cursor = settings.KeyList();

			while (cursor.IsAtEnd()) {
				string key = (string)cursor.NextItem();
				keys.Add(key);
			}

			keys.Sort();

			for (int i = 0; i < keys.CountItems(); i++) {
				string key = (string)keys.GetObject(i);
				string value = settings.Lookup(key);

				if (value.Equals("") || key.Equals(ConnectionObjectSetting)) {
					continue;
				}

				if (!includePrivate && key.StartsWith("_")) {
					continue;
				}

				value = "\"" + value.Replace("\"", "\"\"") + "\"";

				if (builder.Length > 0) {
					builder.Append(";");
				}

				builder.Append(GeneralHelper.FormatWith("{0}={1}", new string[] { key, value }));
			}

			return builder.ToString();
		}

		/// <summary>
		/// Records the next-page token from the last returned item. A missing token, or one equal
		/// to the previous token, ends paging (null) so the same page is not fetched again.
		/// Otherwise the token is added to the parameters and saved with the path and query for
		/// ExecuteNextPage.
		/// </summary>
		public void UpdatePaging(MelmeTro.RSBItem item, ObjectTable parameters, string path, QueryCacheItem query) {
			string nextToken = item.GetAttr(CommandExecutor.NextRowsMarker);

			if (nextToken == null || nextToken.Equals("") || pagingState != null && nextToken.Equals(pagingState.Description)) {
				pagingState = null;
				return;
			}

			parameters.Exchange(CommandExecutor.NextRowsMarker, nextToken);
			ItemInfo info = new ItemInfo();
			info.Description = nextToken;
			info.Source = parameters;
			info.Provider = query;
			info.Caption = path;
			pagingState = info;
		}

		public ListWrapper<MelmeTro.RSBItem> GetCatalogItems(CatalogObjectKind kind, string pattern) {
			return GetCatalog(kind, pattern, false);
		}

		public ListWrapper<MelmeTro.RSBItem> GetCatalog(CatalogObjectKind kind, string pattern, bool raw) {
			return GetCatalog(kind, pattern, raw, true);
		}

		/// <summary>
		/// Lists tables or views matching pattern, as formatted or raw items. It first checks the
		/// schema cache for an exact name hit in both modes. Otherwise it combines script catalog
		/// objects with rows from the system tables/views script, which come from the metadata
		/// database when enabled or else from running the script. Results come out sorted by name,
		/// every seen entry is cached, and timing or errors are logged when log is set.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> GetCatalog(CatalogObjectKind kind, string pattern, bool raw, bool log) {
			TextBuilder message = new TextBuilder();
			message.Append(string.Concat("Executed table schema query: Table Pattern: [", pattern, "], "));
			long start = TimeUtility.CurrentUnixMillis();
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();

			try {
				ObjectTable parameters = new ObjectTable();
				ListWrapper<MelmeTro.RSBItem> formattedItems = new ListWrapper<MelmeTro.RSBItem>();
				ListWrapper<MelmeTro.RSBItem> rawItems = new ListWrapper<MelmeTro.RSBItem>();
				List<string> names = new List<string>();
				MelmeTro.RSBItem cachedFormatted = this.GetCachedItem(connectionKey, pattern, MetadataProvider.LookupMode.Formatted, kind, schemaCacheDuration);
				MelmeTro.RSBItem cachedRaw = this.GetCachedItem(connectionKey, pattern, MetadataProvider.LookupMode.Raw, kind, schemaCacheDuration);

				// The cache counts as a hit only when both the formatted and the raw entry are
				// present, because both lists are cached and returned together.
				if (cachedFormatted != null && cachedRaw != null) {
					rawItems.Add(cachedRaw);
					formattedItems.Add(cachedFormatted);
					names.Add(pattern.ToUpper());
				}

				if (!(formattedItems.GetCount() > 0 && rawItems.GetCount() > 0)) {
					string script;
					string viewName;

					if (kind == CatalogObjectKind.View) {
						script = string.Concat(SchemaHelper.ViewsView, ".", SchemaHelper.RsdExtension);
						viewName = SchemaHelper.ViewsView;
					} else {
						script = string.Concat(SchemaHelper.TablesView, ".", SchemaHelper.RsdExtension);
						viewName = SchemaHelper.TablesView;
					}

					ListWrapper<MelmeTro.RSBItem> objects = ListCatalogObjects(kind);

					using (ListWrapperEnumerator<MelmeTro.RSBItem> items = objects.CreateEnumerator()) {
						while (items.MoveNext()) {
							MelmeTro.RSBItem item = items.Current;
							string name = item.GetAttr(SchemaHelper.ItemTableNameAttr);

							if (name != null && name.Length > 0) {
								MelmeTro.RSBItem formatted = SchemaHelper.MakeObjectItem(item.GetAttr(SchemaHelper.ItemTableNameAttr), kind, item.GetAttr(SchemaHelper.PropertyListAttr));
								formattedItems.Add(formatted);
								rawItems.Add(item);
								names.Add(name.ToUpper());
							}
						}
					}

					if (GeneralHelper.IsFileValid(GeneralHelper.ResolvePath(this.GetLocation(), script)) || SchemaHelper.TableExists(script.ToUpper())) {
						string path = GeneralHelper.ResolvePath(this.GetLocation(), script);

						if (!GeneralHelper.IsNullOrEmpty(pattern)) {
							parameters.Exchange("TableName", pattern);
						}

						ListWrapper<MelmeTro.RSBItem> rows = null;
						DatabaseAccess access = null;

						try {
							// A failed metadata read is treated like an empty one, so the script
							// runs instead.
							if (this.IsCacheMetadataEnabled()) {
								access = this.OpenDatabaseAccess(this.GetCacheProvider(), this.GetCacheConnectionString());

								try {
									rows = this.ReadTableData(access, viewName, pattern);
								} catch (System.Exception) {
									rows = null;
								}
							}

							if (rows == null || rows.GetCount() < 1) {
								ObjectList3 output = this.ExecuteQuery(path, parameters, 0, ExecutionMode.Schema);
								rows = ItemFactory.ToItemList(output);

								if (this.IsCacheMetadataEnabled()) {
									try {
										// Freshly fetched rows are saved to the metadata database
										// for the next call; save failures are ignored.
										WriteTableData(access, viewName, rows);
									} catch (System.Exception) {
									}
								}
							}
						} finally {
							this.CloseAccess(access);
						}

						using (ListWrapperEnumerator<MelmeTro.RSBItem> items = rows.CreateEnumerator()) {
							while (items.MoveNext()) {
								MelmeTro.RSBItem row = items.Current;
								string name = row.GetAttr(SchemaHelper.ItemTableNameAttr);

								// Names already found among script objects win; system rows with
								// the same uppercased name are skipped.
								if (name != null && name.Length > 0 && !names.Contains(name.ToUpper())) {
									string tableName = row.GetAttr(SchemaHelper.ItemTableNameAttr);
									MelmeTro.RSBItem formatted = SchemaHelper.MakeObjectItem(tableName, kind, row.GetAttr(SchemaHelper.PropertyListAttr));
									names.Add(tableName);
									formattedItems.Add(formatted);
									rawItems.Add(row);
								}
							}
						}
					}
				}

				names.Sort();
				string nameAttr = SchemaHelper.ItemTableNameAttr;

				foreach (string name in names) {
					using (ListWrapperEnumerator<MelmeTro.RSBItem> items = formattedItems.CreateEnumerator()) {
						while (items.MoveNext()) {
							MelmeTro.RSBItem item = items.Current;
							string itemName = item.GetAttr(nameAttr);

							if (TextConverter.EqualsIgnoreCase(itemName, name)) {
								// Every matching entry is cached, even when it does not match the
								// pattern, so the next lookup of any listed name can be a cache
								// hit.
								this.PutCachedItem(connectionKey, itemName, item, MetadataProvider.LookupMode.Formatted, kind, schemaCacheDuration);

								// An empty pattern returns all names; otherwise only the exact
								// name, ignoring case, is returned.
								if (!GeneralHelper.IsNullOrEmpty(pattern) && !TextConverter.EqualsIgnoreCase(itemName, pattern)) {
									continue;
								}

								if (!raw) {
									result.Add(item);
								}

								break;
							}
						}
					}

					using (ListWrapperEnumerator<MelmeTro.RSBItem> items = rawItems.CreateEnumerator()) {
						while (items.MoveNext()) {
							MelmeTro.RSBItem item = items.Current;
							string itemName = item.GetAttr(nameAttr);

							if (TextConverter.EqualsIgnoreCase(itemName, name)) {
								this.PutCachedItem(connectionKey, itemName, item, MetadataProvider.LookupMode.Raw, kind, schemaCacheDuration);

								if (!GeneralHelper.IsNullOrEmpty(pattern) && !TextConverter.EqualsIgnoreCase(itemName, pattern)) {
									continue;
								}

								if (raw) {
									result.Add(item);
								}

								break;
							}
						}
					}
				}
			} catch (System.Exception ex) {
				message.Append(string.Concat("Error: ", GeneralHelper.GetExceptionMessage(ex)));

				if (log) {
					this.Log(message.Text(), 1);
				}

				throw;
			}

			long end = TimeUtility.CurrentUnixMillis();
			message.Append(string.Concat("Success: ", result.GetCount(), " results (", end - start, " ms)"));

			if (log) {
				this.Log(message.Text(), 1);
			}

			return result;
		}

		/// <summary>
		/// Collects catalog objects from script files under the location and then from embedded
		/// scripts. For Procedure the non-".rsd" scripts are listed; for other kinds the ".rsd"
		/// scripts whose methods parse to that kind are listed. A location file hides an embedded
		/// script with the same base name, and embedded names starting with "SYS_" are skipped.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> ListCatalogObjects(CatalogObjectKind kind) {
			bool filterByKind = kind != CatalogObjectKind.Procedure;
			ListWrapper<string> names = new ListWrapper<string>();
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
			ListWrapper<MelmeTro.RSBItem> files = new ListWrapper<MelmeTro.RSBItem>();

			if (this.GetLocation() != null && this.GetLocation() != "") {
				files = this.ListScriptFiles();
			}

			for (int i = 0; i < files.GetCount(); i++) {
				MelmeTro.RSBItem file = files.ElementAt(i);
				string name = this.GetBaseName(file.GetAttr("rsb:filename"));
				bool isSchema = this.IsDataFile(file.GetAttr("rsb:filename"));

				if (filterByKind && isSchema) {
					CatalogObjectKind itemKind = this.ParseMethods(file.GetAttr("rsb:methods"));
					MelmeTro.RSBItem item = ItemFactory.CreateDefaultItem();

					if (kind == itemKind) {
						names.Add(name.ToUpper());
						item.SetAttr(SchemaHelper.ItemTableNameAttr, name);
						item.SetAttr(SchemaHelper.PropertyListAttr, file.GetAttr("rsb:properties"));
						result.Add(item);
					}
				} else if (!filterByKind && !isSchema) {
					MelmeTro.RSBItem item = ItemFactory.CreateDefaultItem();
					names.Add(name.ToUpper());
					item.SetAttr(SchemaHelper.ItemTableNameAttr, name);
					item.SetAttr(SchemaHelper.PropertyListAttr, file.GetAttr("rsb:properties"));
					result.Add(item);
				}
			}

			ListWrapper<MelmeTro.RSBItem> embedded = this.ListEmbeddedScripts();

			for (int i = 0; i < embedded.GetCount(); i++) {
				string embeddedName = embedded.ElementAt(i).GetAttr("embeddedname");

				if (names.Contains(this.GetBaseName(embeddedName.ToUpper()))) {
					continue;
				}

				if (embeddedName.ToUpper().StartsWith("SYS_")) {
					continue;
				}

				if (filterByKind && embeddedName.EndsWith(".RSD")) {
					MelmeTro.RSBItem item = ItemFactory.CreateDefaultItem();
					CatalogObjectKind itemKind = this.ParseMethods(embedded.ElementAt(i).GetAttr("info:methods"));

					if (kind == itemKind) {
						names.Add(this.GetBaseName(embeddedName).ToUpper());
						item.SetAttr(SchemaHelper.ItemTableNameAttr, this.GetBaseName(embeddedName));
						item.SetAttr(SchemaHelper.PropertyListAttr, embedded.ElementAt(i).GetAttr("info:properties"));
						result.Add(item);
					}
				} else if (!filterByKind && !embeddedName.EndsWith(".RSD")) {
					MelmeTro.RSBItem item = ItemFactory.CreateDefaultItem();
					names.Add(this.GetBaseName(embeddedName).ToUpper());
					item.SetAttr(SchemaHelper.ItemTableNameAttr, this.GetBaseName(embeddedName));
					item.SetAttr(SchemaHelper.PropertyListAttr, embedded.ElementAt(i).GetAttr("info:properties"));
					result.Add(item);
				}
			}

			return result;
		}

		/// <summary>
		/// Runs each embedded .RSD/.RSB script in info mode and tags its info item with
		/// "embeddedname": info:name with spaces removed plus the uppercase extension. For example,
		/// "My Table" from an .RSD becomes "MyTable.RSD".
		/// </summary>
		private ListWrapper<MelmeTro.RSBItem> ListEmbeddedScripts() {
			ObjectTable parameters = new ObjectTable();
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
			string[] scriptNames = SystemScripts.GetScriptNames();
			parameters.Exchange("@info", "1");

			foreach (string scriptName in scriptNames) {
				if (scriptName.EndsWith(".RSD") || scriptName.EndsWith(".RSB")) {
					ObjectList3 output = this.ExecuteQuery(scriptName, parameters, 1, ExecutionMode.Info);
					// Assumes each info call returns at least one item.
					MelmeTro.RSBItem info = (MelmeTro.RSBItem)output.GetItem(0);
					string name = info.GetAttr("info:name");
					name = name.Replace(" ", "");

					if (scriptName.EndsWith(".RSD")) {
						name += ".RSD";
					} else {
						name += ".RSB";
					}

					info.SetAttr("embeddedname", name);
					result.Add(info);
				}
			}

			return result;
		}

		private string GetBaseName(string path) {
			return Path.GetFileNameWithoutExtension(path);
		}

		/// <summary>
		/// Classifies a script by its allowed methods. Null or empty, or "GET" alone, gives View; a
		/// comma list that includes GET and has more than one entry gives Table, e.g. "GET, POST".
		/// A single non-GET method or a list without GET throws.
		/// </summary>
		private CatalogObjectKind ParseMethods(string methods) {
			ObjectList3 methodList = new ObjectList3();

			if (methods == null || methods == "") {
				return CatalogObjectKind.View;
			}

			if (!methods.Contains(",")) {
				if (TextHelper.EqualsIgnoreCase(methods, "GET")) {
					return CatalogObjectKind.View;
				}

				throw new MelmeTro.RSBException("", "Illegal method " + methods + " found in script.");
			}

			string[] parts = GeneralHelper.SplitTrimmedWith(methods, true, ", ");

			foreach (string part in parts) {
				methodList.Add(part.ToUpper());
			}

			if (!methodList.Contains("GET")) {
				throw new MelmeTro.RSBException("", "Illegal method " + methods + " found in script.");
			}

			if (methodList.CountItems() > 1) {
				return CatalogObjectKind.Table;
			}

			return CatalogObjectKind.View;
		}

		/// <summary>
		/// Lists the top-level .rsb/.rsd files in the location, skipping SysPrefix names, and
		/// parses each one to attach its methods and properties for ParseMethods.
		/// </summary>
		private ListWrapper<MelmeTro.RSBItem> ListScriptFiles() {
			string folder = GeneralHelper.GetFullPathSafe(this.GetLocation());
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();

			if (folder == null || folder.Equals("")) {
				return result;
			}

			DirectoryInfo directory = new DirectoryInfo(folder);

			foreach (FileInfo file in directory.GetFiles("*.*")) {
				string lowerName = file.Name.ToLower();

				if ((lowerName.EndsWith(".rsb") || lowerName.EndsWith(".rsd")) && !lowerName.StartsWith(SchemaHelper.SysPrefix)) {
					MelmeTro.RSBItem item = ItemFactory.CreateDefaultItem();
					item.SetAttr("rsb:fullpath", file.FullName);
					item.SetAttr("rsb:filename", file.Name);
					result.Add(item);
				}
			}

			using (ListWrapperEnumerator<MelmeTro.RSBItem> items = result.CreateEnumerator()) {
				while (items.MoveNext()) {
					MelmeTro.RSBItem item = items.Current;
					string fullPath = item.GetAttr("rsb:fullpath");
					ScriptParser parser = new ScriptParser(fullPath);
					parser.ParseFile();
					OperationInfo operation = parser.Script.ML();

					if (operation != null) {
						item.SetAttr("rsb:methods", operation.Methods);
						item.SetAttr("rsb:properties", operation.Properties);
					}
				}
			}

			return result;
		}

		public ListWrapper<MelmeTro.RSBItem> GetColumnItems(string table) {
			return this.LoadColumns(table, MetadataProvider.LookupMode.Formatted);
		}

		/// <summary>
		/// Pseudo columns for a table. For script-backed tables these are the INPUT items of the
		/// unfiltered schema ("*=*" keeps wildcard names too); for system-table-backed ones they
		/// are string columns named by the PseudoColumns option.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> GetPseudoColumnItems(string table) {
			SysTableKind kind = SchemaHelper.GetAccessLevel(this.GetLocation(), table);
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();

			if (kind == SysTableKind.Script) {
				ListWrapper<MelmeTro.RSBItem> schema = this.GetTableSchemaFiltered(table, "*=*");

				using (ListWrapperEnumerator<MelmeTro.RSBItem> items = schema.CreateEnumerator()) {
					while (items.MoveNext()) {
						MelmeTro.RSBItem item = items.Current;
						string type = item.GetAttr("info:type");

						if ("INPUT".Equals(type.ToUpper())) {
							result.Add(item);
						}
					}
				}
			} else if (kind == SysTableKind.Table) {
				string pseudoColumns = ExcelDriverSettings.Options.I("PseudoColumns");
				string[] names = GeneralHelper.SplitTrimmedWith(pseudoColumns, true, ",");

				foreach (string name in names) {
					result.Add(SchemaHelper.CreateColumnItem(table, name, 0, "string", false, false));
				}
			}

			return result;
		}

		/// <summary>
		/// Mode 1 picks raw rows; 0 and any other value pick formatted rows.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> GetColumnsByMode(string table, int mode) {
			MetadataProvider.LookupMode lookupMode = MetadataProvider.LookupMode.Formatted;

			if (mode == 0) {
				lookupMode = MetadataProvider.LookupMode.Formatted;
			} else if (mode == 1) {
				lookupMode = MetadataProvider.LookupMode.Raw;
			}

			return this.LoadColumns(table, lookupMode);
		}

		/// <summary>
		/// Column metadata for a table, from the schema cache when both raw and formatted lists are
		/// cached, otherwise freshly loaded and then cached. Both lists are also published on
		/// queryState under the lowercased table name. An empty result throws, and the elapsed time
		/// or the error is logged.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> LoadColumns(string table, MetadataProvider.LookupMode mode) {
			TextBuilder message = new TextBuilder();
			message.Append("Executed column schema query: [" + table + "]. ");
			long start = TimeUtility.CurrentUnixMillis();
			ListWrapper<MelmeTro.RSBItem> result = null;

			try {
				ListWrapper<MelmeTro.RSBItem> cachedFormatted = this.GetCachedColumns(connectionKey, table, MetadataProvider.LookupMode.Formatted, schemaCacheDuration);
				ListWrapper<MelmeTro.RSBItem> cachedRaw = this.GetCachedColumns(connectionKey, table, MetadataProvider.LookupMode.Raw, schemaCacheDuration);

				if (cachedFormatted != null && cachedRaw != null) {
					if (queryState != null) {
						queryState.PendingRows.Exchange(table.ToLower(), cachedRaw);
						queryState.CachedRows.Exchange(table.ToLower(), cachedFormatted);
					}

					if (mode == MetadataProvider.LookupMode.Formatted) {
						result = cachedFormatted;
					} else {
						result = cachedRaw;
					}
				} else {
					ListWrapper<MelmeTro.RSBItem> formatted = new ListWrapper<MelmeTro.RSBItem>();
					ListWrapper<MelmeTro.RSBItem> raw = new ListWrapper<MelmeTro.RSBItem>();
					SysTableKind kind = SchemaHelper.GetAccessLevel(this.GetLocation(), table);

					// System-table sources return raw rows that still need BuildColumnItems;
					// script sources are already formatted, so one list serves both modes.
					if (kind == SysTableKind.Table) {
						raw = this.GetTableColumnRows(table);
						formatted = this.BuildColumnItems(table, raw);
					} else if (kind == SysTableKind.Script) {
						formatted = this.GetTableSchema(table);
						raw = formatted;
					}

					if (queryState != null) {
						queryState.PendingRows.Exchange(table.ToLower(), raw);
						queryState.CachedRows.Exchange(table.ToLower(), formatted);
					}

					this.PutCachedColumns(connectionKey, table, formatted, MetadataProvider.LookupMode.Formatted, schemaCacheDuration);
					this.PutCachedColumns(connectionKey, table, raw, MetadataProvider.LookupMode.Raw, schemaCacheDuration);

					if (mode == MetadataProvider.LookupMode.Raw) {
						result = raw;
					} else {
						result = formatted;
					}
				}

				// This also covers tables that are neither kind, which leave both lists empty.
				if (result.GetCount() <= 0) {
					throw new System.Exception("Unable to retrieve columns for table [" + table + "].");
				}
			} catch (System.Exception ex) {
				message.Append("Error: " + GeneralHelper.GetExceptionMessage(ex));
				this.Log(message.Text(), 1);
				throw;
			}

			long end = TimeUtility.CurrentUnixMillis();
			message.Append(string.Concat("Success: ", result.GetCount(), " results (", end - start, " ms)"));
			this.Log(message.Text(), 1);
			return result;
		}

		/// <summary>
		/// Returns key and foreign-key columns. A reference must be "table.column", so "Orders.Id"
		/// gives referenced table Orders and column Id. A reference without a dot is logged and
		/// throws.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> GetKeyColumns(string table, MetadataProvider.LookupMode mode) {
			ListWrapper<MelmeTro.RSBItem> columns = this.LoadColumns(table, mode);
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();

			for (int i = 0; i < columns.GetCount(); i++) {
				MelmeTro.RSBItem column = columns.ElementAt(i);
				bool isKey = GeneralHelper.ParseBoolOr(column.GetAttr(SchemaHelper.IsKeyAttr), false);
				string reference = column.GetAttr(SchemaHelper.ReferenceAttr);
				bool hasReference = !GeneralHelper.IsNullOrEmpty(reference);

				if (hasReference && reference.IndexOf(".") == -1) {
					string error = "Reference (" + reference + ") doesn't contain tablename and colname.";
					this.Log(error, 1);
					throw new System.Exception(error);
				}

				if (isKey || hasReference) {
					MelmeTro.RSBItem key = ItemFactory.CreateDefaultItem();
					key.SetAttr(SchemaHelper.TableNameAttr, column.GetAttr(SchemaHelper.TableNameAttr));
					key.SetAttr(SchemaHelper.ColumnNameAttr, column.GetAttr(SchemaHelper.ColumnNameAttr));
					key.SetAttr(SchemaHelper.IsKeyAttr, column.GetAttr(SchemaHelper.IsKeyAttr));

					if (hasReference) {
						key.SetAttr(SchemaHelper.IsForeignKeyAttr, "True");
						key.SetAttr(SchemaHelper.ReferencedTableNameAttr, GeneralHelper.SplitTrimmed(reference, ".")[0]);
						key.SetAttr(SchemaHelper.ReferencedColumnNameAttr, GeneralHelper.SplitTrimmed(reference, ".")[1]);
					}

					result.Add(key);
				}
			}

			return result;
		}

		/// <summary>
		/// Converts raw column rows into column items. Scale is read from the first present of the
		/// decimal digits, numeric scale and "scale" attributes, and nullability from either
		/// nullable attribute. Ordinals follow row order.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> BuildColumnItems(string table, ListWrapper<MelmeTro.RSBItem> rows) {
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
			int ordinal = 0;

			for (int i = 0; i < rows.GetCount(); i++) {
				MelmeTro.RSBItem row = rows.ElementAt(i);
				string dataType = row.GetAttr(SchemaHelper.SystemDataTypeAttr);
				dataType = this.ApplyIgnoreTypes(dataType);
				string scale = row.GetAttr(SchemaHelper.DecimalDigitsKey);

				if (scale == null) {
					scale = row.GetAttr(SchemaHelper.NumericScaleAttr);
				}

				if (scale == null) {
					scale = row.GetAttr("scale");
				}

				string size = row.GetAttr(SchemaHelper.ColumnSizeAttr);
				size = AdjustColumnSize(size, dataType);
				scale = this.AdjustScale(size, scale, dataType);
				string isNullable = row.GetAttr(SchemaHelper.IsNullableAttr);

				if (isNullable == null) {
					isNullable = row.GetAttr(SchemaHelper.IsNullableKey);
				}

				MelmeTro.RSBItem column = SchemaHelper.CreateColumnItem(table, row.GetAttr(SchemaHelper.ColumnNameAttr), size, ordinal++, dataType, GeneralHelper.ParseBoolOr(row.GetAttr(SchemaHelper.IsKeyAttr), false), GeneralHelper.ParseBoolOr(row.GetAttr(SchemaHelper.IsReadOnlyAttr), false), isNullable, row.GetAttr(SchemaHelper.DescriptionAttr), row.GetAttr(SchemaHelper.PropertiesAttr), scale);
				column.SetAttr(SchemaHelper.ReferenceAttr, row.GetAttr(SchemaHelper.ReferenceAttr));
				result.Add(column);
			}

			return result;
		}

		/// <summary>
		/// Column rows for a table. It tries the metadata database first when metadata caching is
		/// on, then runs the table columns script unless the connection is offline. Offline with
		/// nothing cached gives an empty list.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> GetTableColumnRows(string table) {
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
			string script = string.Concat(SchemaHelper.TableColumnsView, ".", SchemaHelper.RsdExtension);
			string path = GeneralHelper.ResolvePath(this.GetLocation(), script);
			ObjectTable parameters = new ObjectTable();
			parameters.Exchange("TableName", table);
			DatabaseAccess access = null;

			try {
				if (this.IsCacheMetadataEnabled()) {
					access = this.OpenDatabaseAccess(this.GetCacheProvider(), this.GetCacheConnectionString());

					try {
						result = this.ReadTableData(access, SchemaHelper.TableColumnsView, table) ?? new ListWrapper<MelmeTro.RSBItem>();
					} catch (System.Exception) {
					}
				}

				if (result.GetCount() == 0 && !this.IsOffline()) {
					ObjectList3 output = this.ExecuteQuery(path, parameters, 0, ExecutionMode.Schema);
					result = ItemFactory.ToItemList(output);

					if (this.IsCacheMetadataEnabled()) {
						using (ListWrapperEnumerator<MelmeTro.RSBItem> items = result.CreateEnumerator()) {
							while (items.MoveNext()) {
								// Each row is tagged with its table name so ReplaceTableData can
								// delete and re-read only this table's rows in the shared metadata
								// table.
								items.Current.SetAttr("tablename", table);
							}
						}

						try {
							ReplaceTableData(access, SchemaHelper.TableColumnsView, result, table);
						} catch (System.Exception) {
						}
					}
				}
			} finally {
				this.CloseAccess(access);
			}

			return result;
		}

		/// <summary>
		/// Runs the disconnect script if one exists. A failure is logged and swallowed, so Close
		/// still goes on to release resources.
		/// </summary>
		private void Disconnect() {
			TextBuilder message = new TextBuilder();
			message.Append("Executed sys_disconnect: ");
			long start = TimeUtility.CurrentUnixMillis();
			string script = SchemaHelper.DisconnectProcedure + "." + SchemaHelper.RsdExtension;

			if (GeneralHelper.IsFileValid(GeneralHelper.ResolvePath(this.GetLocation(), script)) || SchemaHelper.TableExists(script.ToUpper())) {
				string path = GeneralHelper.ResolvePath(this.GetLocation(), script);
				ObjectTable parameters = new ObjectTable();

				try {
					this.ExecuteQuery(path, parameters, 0, ExecutionMode.Disconnect);
				} catch (System.Exception ex) {
					message.Append(" Error: " + GeneralHelper.GetExceptionMessage(ex));
					this.Log(message.Text(), 1);
					return;
				}
			}

			long end = TimeUtility.CurrentUnixMillis();
			message.Append(string.Concat("Success: (", end - start, " ms)"));
			this.Log(message.Text(), 1);
		}

		private void CloseAccess(DatabaseAccess access) {
			if (access != null) {
				access.Close();
			}
		}

		/// <summary>
		/// Deletes the existing metadata rows for filterTable, then writes the new ones. It returns
		/// false on bad arguments or any failure.
		/// </summary>
		protected internal bool ReplaceTableData(DatabaseAccess access, string tableName, ListWrapper<MelmeTro.RSBItem> rows, string filterTable) {
			bool result = false;

			if (access == null || rows == null || rows.GetCount() == 0 || tableName == null || tableName.Equals("")) {
				return result;
			}

			try {
				if (DatabaseHelper.TableExists(access, tableName)) {
					if (filterTable != null && filterTable.Length > 0) {
						// Quotes are doubled, so "O'Brien" becomes tablename = 'O''Brien'.
						filterTable = "tablename = '" + filterTable.Replace("'", "''") + "'";
					}

					string sql = GeneralHelper.FormatWith("DELETE FROM {0} WHERE ({1})", new string[] { access.FormatIdentifier(tableName), filterTable });
					DatabaseHelper.ExecuteStatement(access, sql);
				}

				result = WriteTableData(access, tableName, rows);
			} catch (System.Exception) {
				result = false;
			}

			return result;
		}

		private bool WriteTableData(DatabaseAccess access, string tableName, ListWrapper<MelmeTro.RSBItem> rows) {
			bool result = false;
			string prefix = access.GetParameterPrefix();
			int index = 1;

			if (access == null || rows == null || rows.GetCount() == 0 || tableName == null || tableName.Equals("")) {
				return result;
			}

			try {
				string definitions = "";
				string columns = "";
				string values = "";
				ObjectList3 names = new ObjectList3();
				string[] attributes = rows.ElementAt(0).ListAttrs();

				foreach (string attribute in attributes) {
					if (!columns.Equals("")) {
						definitions += ",";
						columns += ",";
						values += ",";
					}

					names.Add(attribute);
					definitions = string.Concat(definitions, access.FormatIdentifier(attribute), " ", access.GetSqlType("string", 2000));
					columns += access.FormatIdentifier(attribute);
					values = string.Concat(values, prefix, "p", index++);
				}

				string insert = string.Concat("INSERT INTO ", access.FormatIdentifier(tableName), " (", columns, ") VALUES (", values, ")");
				string create = string.Concat("CREATE TABLE ", access.FormatIdentifier(tableName), " (", definitions, ")");

				if (!DatabaseHelper.TableExists(access, tableName)) {
					DatabaseHelper.ExecuteStatement(access, create);
				}

				using (ListWrapperEnumerator<MelmeTro.RSBItem> items = rows.CreateEnumerator()) {
					while (items.MoveNext()) {
						MelmeTro.RSBItem row = items.Current;
						ObjectList3 rowValues = new ObjectList3();

						// Values are collected in the same order as the column list so each one
						// binds to the matching numbered parameter.
						for (int i = 0; i < names.CountItems(); i++) {
							string name = (string)names.GetItem(i);
							rowValues.Add(row.GetAttr(name));
						}

						DatabaseHelper.ExecuteBatch(access, insert, rowValues);
					}
				}

				result = true;
			} catch (System.Exception) {
				if (access != null) {
					DatabaseHelper.DropTable(access, tableName);
				}
			}

			return result;
		}

		/// <summary>
		/// Reads every row of a metadata table, optionally filtered to one table name, as string
		/// attributes with nulls turned into "". It returns null for bad arguments and an empty
		/// list when the table is missing. On a read failure the table is dropped so the next call
		/// rebuilds it.
		/// </summary>
		private ListWrapper<MelmeTro.RSBItem> ReadTableData(DatabaseAccess access, string tableName, string filterTable) {
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();

			if (tableName == null || tableName.Length == 0 || access == null) {
				return null;
			}

			try {
				if (DatabaseHelper.TableExists(access, tableName)) {
					if (filterTable != null && filterTable.Length > 0) {
						filterTable = access.FormatIdentifier("tablename") + "= '" + filterTable.Replace("'", "''") + "'";
					}

					string sql = DatabaseHelper.BuildSelectQuery(access, tableName, filterTable);
					access.PrepareCommand(sql, false);
					access.ExecuteReader();

					while (access.Read()) {
						FeedItem2 feedItem = new FeedItem2(new AttributeItem());
						feedItem.SetWritable(true);
						MelmeTro.RSBItem row = feedItem;
						int count = access.GetFieldCount();

						for (int i = 0; i < count; i++) {
							object value = access.GetValue(i);

							if (value == null || value == DBNull.Value) {
								value = "";
							}

							row.SetAttr(access.GetColumnName(i), value.ToString());
						}

						result.Add(row);
					}
				}
			} catch (System.Exception) {
				result.Clear();

				try {
					DatabaseHelper.DropTable(access, tableName);
				} catch (System.Exception) {
				}
			}

			return result;
		}

		/// <summary>
		/// A connection failure gives null, which callers treat as "no metadata cache".
		/// </summary>
		private DatabaseAccess OpenDatabaseAccess(string provider, string connection) {
			DatabaseAccess access = null;

			try {
				access = DatabaseHelper.CreateConnection(provider, connection);
			} catch (System.Exception) {
				access = null;
			}

			return access;
		}

		public void Open() {
			try {
				this.Initialize();
			} catch (System.Exception) {
				this.Log("Connection failed to open.", 3);
				throw;
			}

			this.Log("Connection opened successfully.", 3);
		}

		/// <summary>
		/// Brings the connection up in a fixed order. Settings come in from defaults, the runtime
		/// file and dynamic properties; dynamic properties come after InitializeCacheLocation
		/// because reading the connect script needs the command. The connection key is built only
		/// after all settings are loaded so it reflects them. Numeric settings are then validated,
		/// functions registered, and the instance added to the pool.
		/// </summary>
		public void Initialize() {
			this.ValidateLocation();
			metadataProvider = new MetadataProvider(this);
			throttle = new OAuthTokenManager(this);
			this.ApplyDefaultSettings();
			this.LoadRuntimeSettings();
			this.InitializeCacheLocation();
			this.LoadDynamicProperties();
			string provider = this.GetCacheProvider();
			string connection = this.GetCacheConnectionString();

			// Non-default providers need an explicit cache connection; the default SQLite provider
			// can always derive one.
			if (!TextHelper.EqualsIgnoreCase(provider, DefaultProvider) && GeneralHelper.IsNullOrEmpty(connection)) {
				throw new System.Exception("You must provide the cache connection.");
			}

			if (!GeneralHelper.IsNullOrEmpty(connection)) {
				CacheDb = this.CreateCacheDb();
			}

			connectionKey = this.BuildConnectionKey(false);
			string queryProcessor = ExcelDriverSettings.Options.I("QueryProcessor");

			if (!queryProcessor.Equals("")) {
				Processor = CacheFactory.Create().a(settings);
				Processor.a(this);
				Processor.aip = this;
				Processor.Mk();
			}

			string value = GetSetting("querycache");

			if (value != null && value.Length > 0) {
				queryCacheSize = 0;

				try {
					queryCacheSize = int.Parse(value);
				} catch (System.Exception) {
					throw new System.Exception("You must provide a numeric value for QueryCache.");
				}

				// A QueryCache of 0 or less is accepted but attaches no store.
				if (queryCacheSize > 0) {
					QueryCacheStore = CacheRegistry.Find(connectionKey);

					if (QueryCacheStore == null) {
						QueryCacheStore = CacheRegistry.GetOrCreate(connectionKey);
					}
				}
			}

			value = GetSetting("schemacacheduration");

			if (value != null && value.Length > 0) {
				// A SchemaCacheDuration of 0 or less turns schema caching off, because the cache
				// getters return null.
				schemaCacheDuration = 0;

				try {
					schemaCacheDuration = int.Parse(value);
				} catch (System.Exception) {
					throw new System.Exception("You must provide a numeric value for SchemaCache.");
				}
			}

			if (settings.ContainsKey("emptyvaluemode")) {
				EmptyValueModeSetting = ColumnModeFlags.ParseEmpty(settings.Lookup("emptyvaluemode"));
			}

			if (settings.ContainsKey("nullvaluemode")) {
				NullValueMode = ColumnModeFlags.ParseNull(settings.Lookup("nullvaluemode"));
			}

			string maxConnections = settings.Lookup("maxconnections");

			if (maxConnections != null && maxConnections.Length > 0) {
				try {
					int count = int.Parse(maxConnections);
					ConnectionPool.SetMaxConnections(count);
				} catch (System.Exception) {
					throw new System.Exception("You must provide an integer value for MaxConnections.");
				}
			}

			this.RegisterFunctions();
			ConnectionPool.GetInstance().Add(cacheKey, this);
			isOpen = true;
		}

		/// <summary>
		/// Maps "cachedbtype" (ignoring case) to a SQL dialect. Unset means Generic, and unknown
		/// values throw.
		/// </summary>
		private DialectKind GetDialectKind() {
			string value = settings.Lookup("cachedbtype");

			if (value == null || value.Length == 0) {
				return DialectKind.Generic;
			}

			if (TextHelper.EqualsIgnoreCase(value, "MySQL")) {
				return DialectKind.MySql;
			}

			if (TextHelper.EqualsIgnoreCase(value, "SQLServer")) {
				return DialectKind.SqlServer;
			}

			if (TextHelper.EqualsIgnoreCase(value, "Oracle")) {
				return DialectKind.Oracle;
			}

			if (TextHelper.EqualsIgnoreCase(value, "PostgreSQL")) {
				return DialectKind.PostgreSql;
			}

			if (TextHelper.EqualsIgnoreCase(value, "Generic")) {
				return DialectKind.Generic;
			}

			throw new System.Exception("Unrecognized 'Cache DB Type' value encountered: [" + value + "]. Possible values are: 'MySQL', 'SQLServer', 'Oracle' and 'Generic'.");
		}

		/// <summary>
		/// Opens a SQLite temp database with the cache table options; when no location is found it
		/// uses ":memory:", so the data lives only as long as the connection. Failures are logged
		/// and rethrown with context.
		/// </summary>
		internal DatabaseCache CreateTempDatabase() {
			string location = GetSetting("");

			try {
				if (location == null || location.Length == 0) {
					location = ":memory:";
				}

				TempDb = new DatabaseCache(SqliteProvider.SqliteAssemblyName, "data source=file:" + location);
				TempDb.ApplyOptions(this.BuildTableFlags());
				TempDb.OpenConnection();
			} catch (System.Exception ex) {
				string error = "Temp database creation failed. Error: " + GeneralHelper.GetExceptionMessage(ex);
				this.Log(error, 3);
				throw new System.Exception(error);
			}

			this.Log("Temp database created successfully.", 3);
			return TempDb;
		}

		/// <summary>
		/// SCOPE_IDENTITY is always registered; aggregate functions are added only when preload
		/// data is on.
		/// </summary>
		private void RegisterFunctions() {
			CustomFunctions = new FunctionRegistry(MelmeTro.DortaRo.GetAsBool(GetSetting(AllowCustomFunctionsSetting)));
			CustomFunctions.Register("SCOPE_IDENTITY", new ScopeIdentityFunction(this));

			if (this.IsPreloadEnabled()) {
				CustomFunctions.RegisterAggregates();
			}
		}

		/// <summary>
		/// Pool removal and clearing isOpen run even when releasing resources throws.
		/// </summary>
		public void ResetState() {
			try {
				this.ReleaseResources();
			} finally {
				ConnectionPool.GetInstance().Remove(cacheKey);
				isOpen = false;
			}
		}

		/// <summary>
		/// Runs disconnect before releasing, since the disconnect script still needs the command
		/// and settings.
		/// </summary>
		public void Close() {
			try {
				this.Disconnect();
				this.ResetState();
			} catch (System.Exception) {
				this.Log("Connection failed to close.", 3);
				throw;
			}

			this.Log("Connection closed successfully.", 3);
		}

		/// <summary>
		/// Replaces settings with an empty table, so reopening requires the settings to be supplied
		/// again.
		/// </summary>
		protected internal virtual void ReleaseResources() {
			this.DisposeDatabases();

			if (Processor != null) {
				Processor.Ma();
			}

			settings = new GenericTable<string, string>();
		}

		/// <summary>
		/// Closes the event sink and each open database, disposes the command, and clears command
		/// and cacheWriter so a later query re-initializes. A failure closing TempDb is logged and
		/// rethrown.
		/// </summary>
		protected internal void DisposeDatabases() {
			if (eventSink != null) {
				eventSink.Close();
				eventSink = null;
			}

			if (ReadDb != null) {
				ReadDb.CloseConnection();
			}

			if (CacheDb != null) {
				CacheDb.ReleaseConnection();
			}

			if (TempDb != null) {
				try {
					TempDb.CloseConnection();
				} catch (System.Exception ex) {
					string error = "Temp database failed to close. Error: " + GeneralHelper.GetExceptionMessage(ex);
					this.Log(error, 3);
					throw new System.Exception(error);
				}

				this.Log("Temp database closed successfully.", 3);
			}

			if (command != null) {
				command.Dispose();
			}

			command = null;
			cacheWriter = null;
		}

		public void SetEventSink(RecordSource source) {
			eventSink = source;
		}

		/// <summary>
		/// Returns the stored rows only when filterName is set and the table is empty or equals it,
		/// ignoring case. For example, with filterName "Orders", "orders" returns the rows, "Items"
		/// returns an empty list, and an unset filterName always returns an empty list.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> GetResultsFor(string table) {
			if (!GeneralHelper.IsNullOrEmpty(filterName)) {
				if (!(table != null && !table.Equals("") && !TextHelper.EqualsIgnoreCase(table, filterName))) {
					return cachedResults;
				}
			}

			return new ListWrapper<MelmeTro.RSBItem>();
		}

		public ListWrapper<MelmeTro.RSBItem> GetCachedResults() {
			return cachedResults;
		}

		public void SetCachedResults(string table, ListWrapper<MelmeTro.RSBItem> rows) {
			filterName = table;
			cachedResults = rows;
		}

		/// <summary>
		/// Fetches the next page of a paged query. It restores paging and query state from the
		/// source's session, runs a GET in Query mode, updates the token from the last item, and
		/// writes the new paging state back to the session. A session without paging state gives an
		/// empty result.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> ExecuteNextPage(RecordSource source) {
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();

			if (source.Session == null) {
				return result;
			}

			pagingState = source.Session;
			queryState = pagingState.Provider;
			TextBuilder message = new TextBuilder();
			message.Append(string.Concat("Executed query [", queryState.GetQuery().j(), "]. NextToken: [", pagingState.Description, "]. "));
			long start = TimeUtility.CurrentUnixMillis();
			ObjectList3 output = null;

			try {
				output = this.ExecuteQuery(pagingState.Caption, pagingState.Source, 0, ExecutionMode.Query);

				if (output.CountItems() > 0) {
					MelmeTro.RSBItem last = (MelmeTro.RSBItem)output.GetItem(output.CountItems() - 1);
					UpdatePaging(last, pagingState.Source, pagingState.Caption, pagingState.Provider);
				} else {
					this.ResetPaging();
				}

				source.Session = pagingState;
			} catch (System.Exception ex) {
				message.Append("Error: " + GeneralHelper.GetExceptionMessage(ex));
				this.Log(message.Text(), 1);
				throw;
			}

			long end = TimeUtility.CurrentUnixMillis();
			message.Append(string.Concat("Success: (", end - start, " ms)"));
			this.Log(message.Text(), 1);
			return ItemFactory.ToItemList(output);
		}

		internal RecordSource GetCacheHandler(NameResolver query, ListWrapper<QueryParameter2> parameters) {
			return metadataProvider.ExecuteQuery(query, parameters);
		}

		/// <summary>
		/// Makes sure the design-time metadata database exists under ApplicationData, in a folder
		/// named after the assembly's product (or its name). A cache file last accessed more than
		/// 30 minutes ago is deleted and recreated, e.g. one accessed 45 minutes ago; an open
		/// DesignTimeDb is closed first so the file can be removed.
		/// </summary>
		internal void EnsureMetadataDb() {
			Assembly assembly = Assembly.GetExecutingAssembly();
			object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			string product = null;

			if (attributes.Length > 0) {
				AssemblyProductAttribute productAttribute = attributes[0] as AssemblyProductAttribute;

				if (productAttribute != null) {
					product = productAttribute.Product;
				}
			}

			if (product == null) {
				product = assembly.GetName().Name;
			}

			string folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Fabrikam\\" + product);
			DirectoryInfo directory = new DirectoryInfo(folder);

			if (!directory.Exists) {
				try {
					directory.Create();
				} catch (System.Exception ex) {
					throw new System.Exception("Unable to create the metadata which makes the design-time experience better. Detail: " + ex.Message);
				}
			}

			string path = Path.Combine(folder, "cache.db");
			FileInfo file = new FileInfo(path);

			if (file.Exists && DateTime.Now.Subtract(file.LastAccessTime).TotalMinutes > 30d) {
				if (DesignTimeDb != null) {
					DesignTimeDb.CloseConnection();
					DesignTimeDb = null;
				}

				try {
					file.Delete();
				} catch (System.Exception ex) {
					throw new System.Exception("Unable to create the metadata which makes the design-time experience better. Detail: " + ex.Message);
				}
			}

			if (DesignTimeDb == null) {
				DesignTimeDb = new DatabaseCache(DatabaseDialect.CacheDialect.ResolveProviderName(), "data source=file:" + path);
			}

			file = new FileInfo(path);

			// Touching LastAccessTime restarts the 30-minute window on each call.
			if (file.Exists) {
				file.LastAccessTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Fills the design-time database once, only while it has no user tables. It saves table
		/// entries (from GetViews), view entries (from GetProcedures) and the input parameters of
		/// each procedure.
		/// </summary>
		internal void SyncMetadata() {
			if (DesignTimeDb == null || DesignTimeDb.HasUserTables()) {
				return;
			}

			DesignTimeDb.CreateSystemTables();
			ListWrapper<string> tables = new ListWrapper<string>();
			ListWrapper<MelmeTro.RSBItem> tableItems = this.GetViews(null);

			using (ListWrapperEnumerator<MelmeTro.RSBItem> items = tableItems.CreateEnumerator()) {
				while (items.MoveNext()) {
					tables.Add(SchemaHelper.GetTableName(items.Current));
				}
			}

			using (ListWrapperEnumerator<string> names = tables.CreateEnumerator()) {
				while (names.MoveNext()) {
					string name = names.Current;
					ListWrapper<MelmeTro.RSBItem> columns = this.GetTableItems(name);
					DesignTimeDb.SaveTable(name, false, columns);
				}
			}

			ListWrapper<string> views = new ListWrapper<string>();
			ListWrapper<MelmeTro.RSBItem> viewItems = this.GetProcedures(null);

			using (ListWrapperEnumerator<MelmeTro.RSBItem> items = viewItems.CreateEnumerator()) {
				while (items.MoveNext()) {
					views.Add(SchemaHelper.GetTableName(items.Current));
				}
			}

			using (ListWrapperEnumerator<string> names = views.CreateEnumerator()) {
				while (names.MoveNext()) {
					string name = names.Current;
					ListWrapper<MelmeTro.RSBItem> columns = this.GetTableItems(name);
					DesignTimeDb.SaveTable(name, true, columns);
				}
			}

			ListWrapper<MelmeTro.RSBItem> procedures = this.GetAllSchemaItems();

			using (ListWrapperEnumerator<MelmeTro.RSBItem> items = procedures.CreateEnumerator()) {
				while (items.MoveNext()) {
					string name = items.Current.GetAttr(SchemaHelper.ItemTableNameAttr);
					ListWrapper<MelmeTro.RSBItem> parameters = this.GetInputParameters(name);
					DesignTimeDb.SaveProcedures(name, parameters);
				}
			}
		}

		public bool IsCacheLoaded() {
			return cacheLoaded;
		}

		/// <summary>
		/// Procedure catalog items, all of them for an empty name or the one matching it (ignoring
		/// case).
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> GetUnmatchedTables(string name) {
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
			ListWrapper<MelmeTro.RSBItem> procedures = ListCatalogObjects(CatalogObjectKind.Procedure);

			for (int i = 0; i < procedures.GetCount(); i++) {
				string procedureName = procedures.ElementAt(i).GetAttr(SchemaHelper.ItemTableNameAttr);

				if (GeneralHelper.IsNullOrEmpty(name) || TextHelper.EqualsIgnoreCase(name, procedureName)) {
					result.Add(SchemaHelper.CreateProcedureItem(procedureName));
				}
			}

			return result;
		}

		public ListWrapper<MelmeTro.RSBItem> GetInputParameters(string procedure) {
			ListWrapper<MelmeTro.RSBItem> result = new ListWrapper<MelmeTro.RSBItem>();
			ListWrapper<MelmeTro.RSBItem> items = this.GetColumnsOrSchema(procedure);
			int ordinal = 0;

			for (int i = 0; i < items.GetCount(); i++) {
				MelmeTro.RSBItem item = items.ElementAt(i);
				string type = item.GetAttr("info:type").ToUpper();

				if (!type.Equals("INPUT")) {
					continue;
				}

				string name = item.GetAttr("info:name");

				if (name != null && name.Contains("*")) {
					continue;
				}

				if (name == null) {
					name = item.GetAttr(SchemaHelper.ParameterNameAttr);
				}

				string dataType = item.GetAttr("xs:type");

				if (name != null) {
					MelmeTro.RSBItem parameter = ItemFactory.CreateDefaultItem();
					parameter.SetAttr(SchemaHelper.ParamIdAttr, string.Concat("[", procedure, "][@", name, "]"));
					parameter.SetAttr(SchemaHelper.ParamProcedureNameAttr, procedure);
					parameter.SetAttr(SchemaHelper.ParameterNameAttr, "@" + name);
					parameter.SetAttr(SchemaHelper.ParamDataTypeAttr, dataType == null || dataType.Equals("") ? "string" : dataType);
					parameter.SetAttr(SchemaHelper.SystemDataTypeAttr, dataType == null || dataType.Equals("") ? "string" : dataType);
					parameter.SetAttr(SchemaHelper.ParamDescriptionAttr, item.GetAttr("info:description"));
					parameter.SetAttr(SchemaHelper.ParamDirectionAttr, SchemaHelper.InDirection);
					parameter.SetAttr(SchemaHelper.ParamOrdinalAttr, (ordinal++).ToString());
					parameter.SetAttr(SchemaHelper.ParamScaleAttr, string.Concat(SchemaHelper.GetScaleLimit(parameter)));
					result.Add(parameter);
				}
			}

			return result;
		}

		/// <summary>
		/// Known procedures are read from their script schema; any other name is treated as a
		/// script path.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> GetColumnsOrSchema(string name) {
			ListWrapper<MelmeTro.RSBItem> procedures = ListCatalogObjects(CatalogObjectKind.Procedure);
			ListWrapper<string> names = new ListWrapper<string>();

			for (int i = 0; i < procedures.GetCount(); i++) {
				names.Add(procedures.ElementAt(i).GetAttr(SchemaHelper.ItemTableNameAttr).ToUpper());
			}

			if (names.Contains(name.ToUpper())) {
				return this.GetSchemaItemsForTable(name, false);
			}

			return this.GetSchemaForTable(name);
		}

		public bool ShouldPreloadData() {
			return this.ParseBool(GetSetting(""));
		}

		/// <summary>
		/// Defaults to true when "NormalizeQuery" is unset or empty.
		/// </summary>
		public bool ShouldNormalizeQuery() {
			string value = GetSetting("NormalizeQuery");

			if (value != null && value.Length > 0) {
				return this.ParseBool(value);
			}

			return true;
		}

		/// <summary>
		/// Empty or "invariant" gives the invariant culture; other names go to
		/// CultureInfo.GetCultureInfo, which throws for unknown cultures.
		/// </summary>
		public CultureInfo GetCulture() {
			string value = GetSetting(CultureSetting);
			CultureInfo culture = CultureInfo.InvariantCulture;

			if (!(string.IsNullOrEmpty(value) || value.ToLowerInvariant().Equals("invariant"))) {
				culture = CultureInfo.GetCultureInfo(value);
			}

			return culture;
		}

		public bool IsAutoCacheEnabled() {
			return this.ParseBool(GetSetting("AutoCache"));
		}

		public bool IsPreloadEnabled() {
			return this.ParseBool(GetSetting(PreloadDataSetting));
		}

		public string GetPreloadLocation() {
			return GetSetting(PreloadDataLocationSetting);
		}

		public bool IsInitializedState() {
			return isOpen;
		}

		/// <summary>
		/// Never throws; it reads the log file, base folder and verbosity again on each call, so
		/// settings changes apply at once.
		/// </summary>
		public void Log(string message, int level) {
			try {
				TraceLog.WriteLog(cacheKey, message, level, this.GetLogFile(), this.GetBaseFolder(), this.GetVerbosity());
			} catch (System.Exception) {
			}
		}

		/// <summary>
		/// The cache database gets this connection as its diagnostic log, so its messages reach the
		/// same trace file.
		/// </summary>
		internal DatabaseCache CreateCacheDb() {
			DatabaseCache cache = new DatabaseCache(this.GetCacheProvider(), this.GetCacheConnectionString(), this.GetDialectKind());
			TableFlags flags = this.BuildTableFlags();
			cache.ApplyOptions(flags);
			cache.DiagnosticLog = this;
			return cache;
		}

		/// <summary>
		/// Setting-name constants are lowercase without spaces to match the keys PutSetting stores.
		/// </summary>
		public static string DefaultProvider = SqliteProvider.SqliteAssemblyName;
		/// <summary>
		/// Guards ProviderCaches and the column writes to the shared cache across all connections.
		/// </summary>
		public static object SyncLock = new object();
		public static string FeedSetting = "feed";
		public static string RsbFolderSetting = "rsbfolder";
		public static string RsbScriptSetting = "rsbscript";
		public static string CachePartialSetting = "cachepartial";
		public static string CacheMetadataSetting = "cachemetadata";
		public static string SchemaCacheScopeSetting = "schemacachescope";
		public static string AllowCustomFunctionsSetting = "allowcustomfunctions";
		public static string StoresUppercaseSetting = "storesuppercaseidentifiers";
		public static string StoresLowercaseSetting = "storeslowercaseidentifiers";
		public static string EnforcePrimaryKeysSetting = "enforceprimarykeys";
		public static string CacheAutoCommitSetting = "cacheautocommit";
		public static string ReplaceInvalidDatesSetting = "replaceinvaliddateswithnull";
		public static string EnableMultipleSyncsSetting = "enablemultiplesyncs";
		public static string PreloadDataSetting = "preloaddata";
		public static string PreloadDataLocationSetting = "preloaddatalocation";
		public static string EnableCacheEventsSetting = "enablecacheevents";
		public static string CultureSetting = "culture";
		/// <summary>
		/// Shared schema caches, keyed by lowercased connection key; entries are replaced or
		/// evicted once expired.
		/// </summary>
		internal static GenericTable<string, ResultCache> ProviderCaches = new GenericTable<string, ResultCache>();
		public static string ConnectionObjectSetting = "connectionobject";
		public static string ConnectionUidSetting = "connectionuid";
	}
}
