/*
 * Holds one connection's settings in a map whose keys are lowercased, and uses them to run script
 * files (.rsb and .rsd) through a script provider that returns result items. Tables, views and
 * procedures are discovered from local scripts, embedded scripts and sys_ scripts. Their schema is
 * cached for SchemaCacheSeconds, either in a static map shared by every connection with the same
 * connection key or in a per-instance cache, and can also be mirrored as plain rows in a cache
 * database. Initialize must run before queries: it loads settings, builds the provider, derives
 * the connection key and registers the connection in the pool. ExecuteQueryInternal prepares the
 * provider with parameters, an HTTP method and attribute providers, then runs the script from disk
 * or from the embedded store. CloseConnection runs the disconnect script, releases resources and
 * empties the settings map.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using MelmeTro;

namespace App.Metadata
{

  /// <summary>
  /// Connection object.
  /// </summary>
  public class CacheConnection : CacheConnectionBase, ICacheConnection
  {
    /// <summary>
    /// Created in Initialize by CreateCacheProvider only when a cache connection string resolves to
    /// something non-empty; ReleaseResources calls ReleaseConnection on it instead of closing it.
    /// </summary>
    internal TableCache MainConnection;
    /// <summary>
    /// Closed in ReleaseResources whenever it is set; this class never assigns it.
    /// </summary>
    internal TableCache SchemaConnection;
    /// <summary>
    /// The design-time metadata database opened by EnsureMetadataDatabase and filled by
    /// SyncMetadata; it is closed and set to null when its file is renewed.
    /// </summary>
    internal TableCache MetadataConnection;
    /// <summary>
    /// Set by CreateTempDatabase; ReleaseResources closes it and logs the result at level 3.
    /// </summary>
    internal TableCache TempConnection;
    /// <summary>
    /// Looked up or created by connection key in Initialize, and only when the querycache setting
    /// is a positive number, so connections with identical public settings share one store.
    /// </summary>
    internal QueryCacheManager QueryCacheStore;

    /// <summary>
    /// The file name of the cache database.
    /// </summary>
    private string cacheFileName = "cache.db";

    /// <summary>
    /// The next page to request. RememberPage sets it when a paging token is present, ClearLastPage
    /// resets it, and RememberPage also compares against it so that a repeated token ends paging.
    /// </summary>
    internal ItemDescriptor PendingPage;
    /// <summary>
    /// Created in Initialize; GetCache delegates to it, so GetCache can only be used after
    /// Initialize.
    /// </summary>
    private MetadataTableBuilder metadataBuilder;
    /// <summary>
    /// Rebuilt by InitializeCacheProvider. ExecuteQueryInternal calls Initialize when it is null,
    /// and ReleaseResources disposes it and sets it to null.
    /// </summary>
    internal CacheProvider2 Provider;
    /// <summary>
    /// Set true at the end of Initialize and false in Disconnect; IsInitialized reports it.
    /// </summary>
    private bool initialized = false;
    private bool metadataSynced = false;
    /// <summary>
    /// Set when GetCacheConnectionString falls back to the path computed by GetCacheDbFilePath
    /// because no cache location was configured.
    /// </summary>
    private bool usingDefaultCacheLocation = false;
    /// <summary>
    /// Holds the last item the collector saw during the most recent ExecuteQueryInternal call.
    /// </summary>
    private RSBItem lastItem;
    /// <summary>
    /// The sorted public connection string built by BuildConnectionString(false) in Initialize. It
    /// keys the global schema cache and the query cache store; until Initialize runs it is empty,
    /// so all caching done before then shares the empty key.
    /// </summary>
    private string connectionKey = "";
    /// <summary>
    /// Set by SetListener; ReleaseResources resets it and clears the reference.
    /// </summary>
    private ResultSource listener;

    /// <summary>
    /// The configuration.
    /// </summary>
    private ItemMap<string, string> settings = new ItemMap<string, string>();

    /// <summary>
    /// Paired with LastFilter: SetCurrentItems stores both, and GetSavedItems hands these back only
    /// for a compatible filter.
    /// </summary>
    private ItemList<RSBItem> currentItems;
    /// <summary>
    /// Per-instance schema cache, used when the schemacachescope setting is anything other than
    /// "global"; GetSchemaCache replaces it once it has expired.
    /// </summary>
    internal ResultCache SchemaCache = new ResultCache();
    public string LastFilter;
    /// <summary>
    /// ExecuteQueryInternal passes this, SecondaryCache and TertiaryCache to the provider after the
    /// AttributeProvider, in that order. This one also carries the query whose WHERE is
    /// pre-evaluated and receives the column lists that LoadColumns loads.
    /// </summary>
    public ResultItem PrimaryCache;
    public ColumnAttributes SecondaryCache;
    public FilterAttributes TertiaryCache;
    /// <summary>
    /// -1 turns off the page-full check in ExecuteQueryInternal.
    /// </summary>
    public int MaxRowsPerPage = -1;
    /// <summary>
    /// Recomputed after each ExecuteQueryInternal call. It is true only in Query mode when more
    /// rows came back than MaxRowsPerPage; for example a limit of 100 with 101 rows sets it, while
    /// exactly 100 rows does not.
    /// </summary>
    public bool IsPageFull = false;
    /// <summary>
    /// WriteCacheBegin stamps it, the insert, delete and info event scripts pass it along, and
    /// WriteCacheEnd sends it one last time before clearing it.
    /// </summary>
    private string transactionId = "";
    /// <summary>
    /// When user and password are both non-null, the EngineProxy is built from them; otherwise it
    /// wraps the script provider.
    /// </summary>
    private string user;
    private string password;
    /// <summary>
    /// Null means the ignoretypes setting has not been read yet; once built, the list is not
    /// rebuilt when settings change.
    /// </summary>
    private ItemList<string> ignoredTypes;
    /// <summary>
    /// -1 means the maxprecision setting has not been read yet; 0 after reading means no precision
    /// override applies.
    /// </summary>
    private int maxPrecision = -1;
    /// <summary>
    /// Runs the cache event scripts (cache_begin, cache_insert and the others) and is rebuilt with
    /// the provider.
    /// </summary>
    public EngineProxy RequestWriter;
    /// <summary>
    /// Both maps are keyed by uppercased column name and are cleared and refilled on every
    /// LoadCacheTables call.
    /// </summary>
    private ItemMap<string, SqlFunctionCall> functionCalls = new ItemMap<string, SqlFunctionCall>();
    private ItemMap<string, ColumnValueSpec> columnValues = new ItemMap<string, ColumnValueSpec>();
    /// <summary>
    /// Built by RegisterFunctions during Initialize; LoadCacheTables hands it to
    /// SqlFunctionCall.Create, so it must exist before any query columns are loaded.
    /// </summary>
    internal FunctionRegistry FunctionRegistry;
    /// <summary>
    /// Overridden in Initialize by the emptyvaluemode and nullvaluemode settings when they are
    /// present.
    /// </summary>
    internal CacheMode EmptyValueMode = CacheMode.EmptyDefaults;
    internal CacheMode NullValueMode = CacheMode.NullDefaults;
    /// <summary>
    /// Unique for each instance; it is the key under which Initialize adds this connection to the
    /// ConnectionPool and the identity passed to TraceLogger.
    /// </summary>
    internal string CacheProviderKey = UniqueIdGenerator.Generate();
    /// <summary>
    /// Created in Initialize; ExecuteQuery asks it for an access token before running scripts that
    /// need authentication.
    /// </summary>
    internal OAuthManager ConnectionGuard;
    private bool hasLimit = false;
    /// <summary>
    /// -1 until Initialize reads the querycache setting.
    /// </summary>
    internal int QueryCacheSize = -1;
    /// <summary>
    /// Lifetime of cached schema entries in seconds, so the default is one hour; a value of 0 or
    /// less makes GetSchemaCache return null, which turns off every schema cache read and write.
    /// </summary>
    internal int SchemaCacheSeconds = 3600;

    /// <summary>
    /// Compared case-insensitively in GetCacheConnectionString and Initialize; only this provider
    /// gets a cache connection string derived from a file location.
    /// </summary>
    public static string DefaultProvider = CacheProvider.ProviderName;
    /// <summary>
    /// Guards the static SchemaCacheByScope map, which every instance shares; SetCachedColumns also
    /// takes it around the whole write.
    /// </summary>
    public static object SyncLock = new object();
    /// <summary>
    /// The setting key constants are all lowercase. Several methods pass them straight to
    /// settings.Get without lowercasing, so they only match because StoreSetting lowercases keys
    /// when storing.
    /// </summary>
    public static string FeedKeyName = "feed";
    public static string FolderSettingKey = "rsbfolder";
    public static string ScriptSettingKey = "rsbscript";
    public static string PartialCacheKey = "cachepartial";
    public static string MetadataSettingKey = "cachemetadata";
    public static string SchemaCacheScopeKey = "schemacachescope";
    public static string AllowCustomFunctionsKey = "allowcustomfunctions";
    public static string StoreUppercaseKey = "storesuppercaseidentifiers";
    public static string StoreLowercaseKey = "storeslowercaseidentifiers";
    public static string EnforcePrimaryKeysKey = "enforceprimarykeys";
    public static string CacheAutoCommitKey = "cacheautocommit";
    public static string ReplaceInvalidDatesKey = "replaceinvaliddateswithnull";
    public static string EnableMultipleSyncsKey = "enablemultiplesyncs";
    public static string PreloadDataKey = "preloaddata";
    public static string PreloadLocationKey = "preloaddatalocation";
    public static string EnableCacheEventsKey = "enablecacheevents";
    public static string CultureKey = "culture";
    /// <summary>
    /// Static and process-wide: connections whose connection keys match case-insensitively share
    /// one ResultCache when the scope is global.
    /// </summary>
    internal static ItemMap<string, ResultCache> SchemaCacheByScope = new ItemMap<string, ResultCache>();
    public static string ConnectionObjectKey = "connectionobject";
    public static string ConnectionUidKey = "connectionuid";

    /// <summary>
    /// Constructor.
    /// </summary>
    public CacheConnection()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="location">The source of all script files.</param>
    public CacheConnection(string location, string username, string password)
    {
      // The credentials are kept because InitializeCacheProvider rebuilds the provider and
      // EngineProxy later from the same fields.
      this.user = username;
      this.password = password;
      // Stored under the key "location", which GetLocation and every script path are built from.
      SetLocation(location);
      Provider = new CacheProvider2((string)null, password);
      // Credentials win only when both are non-null; a single missing value falls back to the
      // provider-based proxy.
      if (username != null && password != null)
        RequestWriter = new EngineProxy(username, password);
      else
        RequestWriter = new EngineProxy(Provider);
    }

    /// <summary>
    /// Gets the time (in seconds) allowed for the executing query to complete.
    /// </summary>
    public int GetTimeoutSeconds()
    {
      // Stays 15 when the timeout setting is absent or fails to convert, because any exception
      // from the conversion is discarded.
      int timeout = 15;

      try
      {
        timeout = DortaRo.GetAsInt(GetSetting("timeout"));
      }
      catch (Exception)
      {
      }

      return timeout;
    }

    /// <summary>
    /// Computes the scale for numeric types from the given size (precision).
    /// </summary>
    private string GetScale(string size, string scale, string typename)
    {
      // Either value missing or empty means no scale at all, not a default of zero.
      if (scale == null || scale.Equals("") || size == null || size.Equals(""))
        return null;

      typename = typename.ToLower();
      // Only decimal, double and float carry a scale; every other type gets null here.
      if (typename.Equals("decimal") || typename.Equals("double") || typename.Equals("float"))
      {
        try
        {
          int scaleValue = DortaRo.GetAsInt(scale);
          int precision = DortaRo.GetAsInt(size);
          // A scale larger than the precision is clamped to one less than the precision: size "5"
          // with scale "8" gives "4", while size "10" with scale "2" keeps "2".
          if (scaleValue > precision)
            return (precision - 1).ToString();
          return scale != null ? scale : "";
        }
        catch (Exception)
        {
          // A non-numeric scale or size is reported as a schema configuration error rather than
          // skipped.
          throw new RSBException("InvalidConnectionProperty", "The scale and size (precision) should be numeric. Please check your schema.");
        }
      }

      return null;
    }

    /// <summary>
    /// Handles the retrieving of missing column sizes.
    /// </summary>
    private string GetColumnSize(string size, string typename)
    {
      // The size text is returned unchanged unless one of the rules below replaces it.
      string text = size;
      try
      {
        int precision = 0;
        if (size != null && size.Length > 0)
          precision = int.Parse(text);
        // String columns whose size is missing, zero or negative get MetadataHelper.DefaultLength.
        if (precision <= 0 && StringHelper.EqualsIgnoreCase(typename, "string"))
          text = MetadataHelper.DefaultLength;
      }
      catch (Exception)
      {
      }

      // The maxprecision setting is read lazily on the first call only and then reused.
      if (maxPrecision == -1)
      {
        string maxprec = GetSetting("maxprecision");
        // Set to 0 before parsing so that an absent setting is remembered and not looked up again.
        maxPrecision = 0;

        if (maxprec != null && !maxprec.Equals(""))
        {
          try
          {
            maxPrecision = DortaRo.GetAsInt(maxprec);
          }
          catch (Exception)
          {
            throw new RSBException("InvalidConnectionProperty", "Incorrect value for the connection property Max Precision. It should be an integer. It was [" + maxprec + "].");
          }
        }
      }

      // A positive max precision replaces the size of every decimal, double and float column
      // whatever size it declared. With maxprecision 18, a decimal of size 38 becomes "18", and
      // GetScale then clamps its scale against 18.
      if (maxPrecision > 0)
      {
        typename = typename.ToLower();
        if (typename.Equals("decimal") || typename.Equals("double") || typename.Equals("float"))
        {
          text = maxPrecision + "";
        }
      }

      return text;
    }

    /// <summary>
    /// Maps the ignored data types to string.
    /// </summary>
    private string MapDataType(string typename)
    {
      // Types not named in ignoretypes pass through unchanged.
      string result = typename;
      if (ignoredTypes == null)
      {
        ignoredTypes = new ItemList<string>();
        string id = GetSetting("ignoretypes");

        if (id != null && !id.Equals(""))
        {
          // The list is lowercased and each type name is lowercased for comparison, so the match
          // ignores case: "ignoretypes=Time, Date" maps a column typed "DATE" to "string".
          id = id.ToLower();
          try
          {
            string[] parts = Utility.SplitTrimmed(id, ",");
            for (int i = 0; i < parts.Length; i++)
              ignoredTypes.Add(parts[i]);
          }
          catch (Exception)
          {
            throw new RSBException("InvalidConnectionProperty", "Incorrect value for the connection property IgnoreTypes. It should be a comma separated string of types. It was [" + id + "].");
          }
        }
      }

      if (ignoredTypes.GetCount() > 0)
      {
        if (ignoredTypes.Contains(typename.ToLower()))
          result = "string";
      }

      return result;
    }

    /// <summary>
    /// Returns the shared cache for one connection key, creating a new one when it is absent or
    /// older than lifetime seconds.
    /// </summary>
    private static ResultCache GetGlobalSchemaCache(string key, int lifetime)
    {
      if (lifetime <= 0)
        return null;

      // Lowercasing makes connection keys that differ only in case share one cache.
      string id = key.ToLower();
      ResultCache schema;
      lock (SyncLock)
      {
        schema = SchemaCacheByScope.Get(id);
        // An expired cache is replaced with a new, empty one rather than refreshed, so every entry
        // is loaded again.
        if (schema == null || schema.IsExpired(lifetime))
        {
          schema = new ResultCache();
          SchemaCacheByScope.Put(id, schema);
        }

        // Each call also sweeps out expired caches that belong to other connection keys, so the
        // static map does not keep dead scopes.
        foreach (string name in SchemaCacheByScope.GetKeys())
        {
          if (SchemaCacheByScope.Get(name).IsExpired(lifetime))
            SchemaCacheByScope.Remove(name);
        }
      }

      return schema;
    }

    /// <summary>
    /// Chooses between the process-wide cache keyed by connection and this instance's own cache,
    /// based on the schemacachescope setting.
    /// </summary>
    private ResultCache GetSchemaCache(string key, int lifetime)
    {
      if (lifetime <= 0)
        return null;

      // The scope defaults to global when the setting is absent, so connections share schema
      // unless told otherwise.
      string scope = GetSettingOrDefault(SchemaCacheScopeKey, "global");
      if ("global".Equals(scope.ToLower()))
      {
        return GetGlobalSchemaCache(key, lifetime);
      }
      else
      {
        // The per-instance cache follows the same expiry rule, starting over once lifetime seconds
        // have passed.
        if (SchemaCache == null || SchemaCache.IsExpired(lifetime))
          SchemaCache = new ResultCache();
        return SchemaCache;
      }
    }

    /// <summary>
    /// Returns a cloned column list for one table, or null when caching is off or nothing is
    /// cached.
    /// </summary>
    private ItemList<RSBItem> GetCachedColumns(string key, string table, MetadataTableBuilder.SearchMode mode, int lifetime)
    {
      ItemList<RSBItem> ret = null;
      ResultCache schema = GetSchemaCache(key, lifetime);
      if (schema == null)
        return null;

      // Raw lists (the source rows) live in aliasRows and formatted column items live in
      // tableRows, both keyed by the uppercased table name, so lookups ignore case.
      if (mode == MetadataTableBuilder.SearchMode.Raw)
        ret = schema.aliasRows.Get(table.ToUpper());
      else
        ret = schema.tableRows.Get(table.ToUpper());

      if (ret != null)
      {
        // Callers receive a clone, so changing the returned items does not alter what later
        // callers read from the cache.
        ret = MetadataHelper.CloneItems(ret);
      }

      return ret;
    }

    /// <summary>
    /// Looks up one cached table item by exact uppercased name; table kinds other than Table and
    /// View always miss.
    /// </summary>
    private RSBItem GetCachedTable(string key, string table, MetadataTableBuilder.SearchMode mode, TableKind kind, int lifetime)
    {
      if (table == null || table.Length <= 0)
        return null;

      ResultCache schema = GetSchemaCache(key, lifetime);
      if (schema == null)
        return null;

      string name = table.ToUpper();
      RSBItem ret = null;
      // Tables use tableFirstRow and aliasFirstRow, while views use keyRows and keyFirstRow, so a
      // table and a view with the same name never collide.
      if (kind == TableKind.Table)
      {
        if (mode == MetadataTableBuilder.SearchMode.Formatted)
          ret = schema.tableFirstRow.Get(name);
        else if (mode == MetadataTableBuilder.SearchMode.Raw)
          ret = schema.aliasFirstRow.Get(name);
      }
      else if (kind == TableKind.View)
      {
        if (mode == MetadataTableBuilder.SearchMode.Formatted)
          ret = schema.keyRows.Get(name);
        else if (mode == MetadataTableBuilder.SearchMode.Raw)
          ret = schema.keyFirstRow.Get(name);
      }

      // The caller gets a new empty item carrying the cached item's attribute map instead of the
      // cached item object itself.
      if (ret != null)
      {
        //return a copy of the item from the cache
        RSBItem copyItem = ItemFactory.CreateEmptyItem();
        DatePartMap attrs = ((ItemWrapper)ret).GetItemData().GetAttributes();
        ((ItemWrapper)copyItem).GetItemData().SetAttributes(attrs);
        ret = copyItem;
      }
      return ret;
    }

    private void SetCachedColumns(string key, string table, ItemList<RSBItem> columns, MetadataTableBuilder.SearchMode mode, int lifetime)
    {
      // Empty column lists are never cached, so a table that returned nothing is queried again
      // next time.
      if (columns == null || columns.GetCount() == 0 || table == null || table.Length == 0 || lifetime <= 0)
        return;

      // GetSchemaCache may take SyncLock again for the global scope; C# monitors are re-entrant,
      // so the same thread does not block itself.
      lock (SyncLock)
      {
        ResultCache schema = GetSchemaCache(key, lifetime);
        if (schema == null)
          return;
        if (mode == MetadataTableBuilder.SearchMode.Raw)
          schema.aliasRows.Put(table.ToUpper(), columns);
        else
          schema.tableRows.Put(table.ToUpper(), columns);
      }
    }

    /// <summary>
    /// Stores one table item under its uppercased name in the map chosen by kind and mode.
    /// </summary>
    private void SetCachedTable(string key, string table, RSBItem item, MetadataTableBuilder.SearchMode mode, TableKind kind, int lifetime)
    {
      // Nothing is stored when there is no item, the name is empty, or caching is turned off.
      if (item == null || table.Length == 0 || lifetime <= 0)
        return;

      ResultCache schema = GetSchemaCache(key, lifetime);
      if (schema == null)
        return;

      // Locks the chosen cache object itself instead of SyncLock, so writes to different caches do
      // not wait on each other.
      lock (schema)
      {
        string name = table.ToUpper();

        if (kind == TableKind.Table)
        {
          if (mode == MetadataTableBuilder.SearchMode.Formatted)
            schema.tableFirstRow.Put(name, item);
          else if (mode == MetadataTableBuilder.SearchMode.Raw)
            schema.aliasFirstRow.Put(name, item);
        }
        else if (kind == TableKind.View)
        {
          if (mode == MetadataTableBuilder.SearchMode.Formatted)
            schema.keyRows.Put(name, item);
          else if (mode == MetadataTableBuilder.SearchMode.Raw)
            schema.keyFirstRow.Put(name, item);
        }
      }
    }

    public string GetLocation()
    {
      // A location starting with "~" is first mapped through the web host; an absent location
      // comes back as an empty string, never null.
      string location = GetSetting("location");
      location = ResolveVirtualPath(location);
      return location == null ? "" : location;
    }

    public string GetLogFile()
    {
      // The log file path gets the same "~" mapping as the location.
      string logfile = GetSetting("logfile");
      logfile = ResolveVirtualPath(logfile);
      if (logfile == null)
        return "";
      return logfile;
    }

    public string GetPseudoColumns()
    {
      // GetSetting lowercases the key, so this reads the "pseudocolumns" entry.
      return GetSetting("PseudoColumns");
    }

    /// <summary>
    /// Maps a virtual path through System.Web's HttpContext.Current.Server.MapPath by reflection,
    /// so no compile-time reference to System.Web is needed.
    /// </summary>
    private string MapPathFromHttpContext(string location)
    {
      try
      {
        Assembly assembly = Assembly.LoadWithPartialName("System.Web");
        byte[] key = assembly.GetName().GetPublicKeyToken();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < key.Length; i++)
          sb.Append(key[i].ToString("x2"));
        string typename = "System.Web.HttpContext, System.Web, Version=" + Environment.Version.Major + "." + Environment.Version.Minor + ".0.0, Culture=neutral, PublicKeyToken=" + sb.ToString();
        Type httpContext = Type.GetType(typename);
        // When the type cannot be resolved, the path is handed back unchanged rather than null,
        // and callers treat that as a successful mapping.
        if (httpContext == null)
          return location;

        PropertyInfo piHttpContextCurrent = httpContext.GetProperty("Current");
        object ifaceCurrent = piHttpContextCurrent.GetValue(null, null);
        // No current request, server object or MapPath means the method cannot map the path, and
        // it reports this with null.
        if (ifaceCurrent == null) return null;

        Type httpRequest = ifaceCurrent.GetType();
        if (httpRequest == null) return null;

        PropertyInfo piRequestServer = httpRequest.GetProperty("Server");
        if (piRequestServer == null) return null;

        object ifaceServer = piRequestServer.GetValue(ifaceCurrent, null);
        if (ifaceServer == null) return null;

        httpRequest = ifaceServer.GetType();

        MethodInfo miMapPath = httpRequest.GetMethod("MapPath");
        try
        {
          object ret = miMapPath.Invoke(ifaceServer, new object[] { location });
          return ret as string;
        }
        catch (Exception ex2)
        {
          // Reflection wraps exceptions thrown by MapPath, so the inner exception is rethrown when
          // one exists; the outer catch then discards it and the method returns null.
          if (ex2.InnerException != null)
            throw ex2.InnerException;
          throw ex2;
        }
      }
      catch (Exception)
      {
      }
      return null;
    }

    /// <summary>
    /// Paths starting with "~" are mapped through the current web context.
    /// </summary>
    private string ResolveVirtualPath(string location)
    {
      string location2;
      // Only paths that start with "~" are mapped; when mapping yields null, the original text is
      // kept.
      if (location != null && location.Length > 0 && location[0] == '~')
      {
        location2 = MapPathFromHttpContext(location);
        if (location2 != null)
          location = location2;
      }
      return location;
    }

    /// <summary>
    /// Used as the base directory for logging.
    /// </summary>
    internal string GetBaseDirectory()
    {
      string location = GetLocation();
      if (location != null)
        return location;

      return Directory.GetCurrentDirectory();
    }

    /// <summary>
    /// Turns a relative path into a usable one, trying each source in turn; any exception makes it
    /// return null.
    /// </summary>
    internal string ResolveFile(string path, bool mustExist)
    {
      try
      {
        // Empty and rooted paths are returned as they are.
        if (Utility.IsNullOrEmpty(path))
          return path;

        if (Utility.IsRooted(path))
          return path;

        // Where System.Web's HttpContext cannot be resolved, this returns the path itself, so a
        // relative path comes back unchanged; only a null answer moves on to the current-directory
        // checks.
        string checkHttp = MapPathFromHttpContext(path);
        if (checkHttp != null)
          return checkHttp;

        // Resolution order is: the current directory when mustExist is set and the file is valid,
        // then the current directory when the file is accessible, and finally the folder of the
        // executing assembly.
        string fullPath = Utility.CombinePath(Directory.GetCurrentDirectory(), path);
        if (mustExist && Utility.IsValidFile(fullPath))
          return fullPath;

        if (Utility.CanAccessFile(fullPath))
          return fullPath;

        return Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString(), path);
      }
      catch (Exception)
      {
      }
      return null;
    }

    /// <summary>
    /// Builds the cache options from the connection properties.
    /// </summary>
    private QueryFlags BuildQueryFlags()
    {
      // Builds QueryFlags from the individual identifier and key settings first, then layers the
      // comma-separated cacheoptions list on top.
      QueryFlags flags = new QueryFlags();
      string upper = GetStoreUppercaseSetting();
      // The uppercase-identifier setting drives SetDirty and the lowercase one drives SetInserted,
      // so both names map to flags that do not share their wording.
      if (upper != null && upper.Length > 0)
        flags.SetDirty(ParseBool(upper));

      string lower = GetStoreLowercaseSetting();
      if (lower != null && lower.Length > 0)
        flags.SetInserted(ParseBool(lower));

      string enforce = GetEnforcePrimaryKeysSetting();
      if (enforce != null && enforce.Length > 0)
      {
        flags.SetEnabled(ParseBool(enforce));
      }
      else
      {
        // Without an explicit enforceprimarykeys setting, the library default EnforcePrimaryKeys
        // decides.
        enforce = ExcelAdoDefaults.Settings.GetString("EnforcePrimaryKeys");
        if (enforce != null && enforce.Length > 0)
          flags.SetEnabled(ParseBool(enforce));
      }

      string options = settings.Get("cacheoptions");
      if (options != null && options.Length > 0)
      {
        // Whitespace is stripped before splitting, so "AutoCommit, DropExisting" yields
        // SetReadOnly(true) and SetDetached(true). Options can only switch flags on, so
        // cacheoptions can never turn off a flag set above, and unknown names are ignored.
        options = Utility.RegexReplace(options, "\\s+", "");
        string[] parts = StringHelper.Split(options, ",");
        foreach (string option in parts)
        {
          if (StringHelper.EqualsIgnoreCase(option, "AutoCommit"))
            flags.SetReadOnly(true);
          else if (StringHelper.EqualsIgnoreCase(option, "AlterSchema"))
            flags.SetLocked(true);
          else if (StringHelper.EqualsIgnoreCase(option, "WithTruncate"))
            flags.SetSelected(true);
          else if (StringHelper.EqualsIgnoreCase(option, "DropExisting"))
            flags.SetDetached(true);
          else if (StringHelper.EqualsIgnoreCase(option, "EnforcePrimaryKeys"))
            flags.SetEnabled(true);
          else if (StringHelper.EqualsIgnoreCase(option, "ReplaceInvalidDatesWithNull"))
            flags.SetValid(true);
          else if (StringHelper.EqualsIgnoreCase(option, "StoresUppercaseIdentifiers"))
            flags.SetDirty(true);
          else if (StringHelper.EqualsIgnoreCase(option, "StoresLowercaseIdentifiers"))
            flags.SetInserted(true);
          else if (StringHelper.EqualsIgnoreCase(option, "ContinueOnError"))
            flags.SetPending(true);
        }
      }

      return flags;
    }

    public void SetLocation(string location)
    {
      // Stored under "Location", which StoreSetting normalises to "location".
      StoreSetting("Location", location);
    }

    public void SetSetting(string key, string val)
    {
      StoreSetting(key, val);
    }

    /// <summary>
    /// Sets a connection property.
    /// </summary>
    /// <param name="key">e.g. "Location" - the connection property's name</param>
    /// <param name="val">The expected value of the connection property</param>
    public void StoreSetting(string key, string val)
    {
      // Keys are lowercased and all whitespace is removed, so "Cache Location" and "cachelocation"
      // name the same setting.
      key = key.ToLower();
      key = Utility.RegexReplace(key, "\\s+", "");
      if (settings == null)
      {
        settings = new ItemMap<string, string>();
      }
      // A null value is ignored and leaves any existing value in place, while an empty string is
      // stored.
      if (val != null)
      {
        settings.Put(key, val);
      }
    }

    /// <summary>
    /// Gets the driver property value.
    /// </summary>
    /// <param name="key">The property name</param>
    /// <returns>The driver property value, if any, otherwise null</returns>
    public string GetSetting(string key)
    {
      // Only lowercases the key and does not remove whitespace, so callers must pass keys without
      // spaces to find what StoreSetting stored.
      return settings.Get(key.ToLower());
    }

    /// <summary>
    /// Loads the Other and ApplicationSettings properties into key=value pairs.
    /// </summary>
    public void LoadSettingsFiles()
    {
      // "other" is applied before "applicationsettings", and each overwrites earlier values for
      // the same keys, including those from the original connection string.
      if (settings.ContainsKey("other"))
        LoadSettingsFile(settings.Get("other"));

      if (settings.ContainsKey("applicationsettings"))
        LoadSettingsFile(settings.Get("applicationsettings"));
    }

    /// <summary>
    /// Sets the properties given as a connection string.
    /// </summary>
    public void LoadSettingsFile(string val)
    {
      // The value is parsed as a connection string, and each key then goes through StoreSetting
      // for the same key normalisation.
      DatePartMap parsed = DataTypeHelper.ParseConnectionString(val);
      ObjectEnumerator it = parsed.GetIterator();

      while (it.HasNext())
      {
        string key = (string)it.NextItem();
        StoreSetting(key, (string)parsed.Get(key));
      }
    }

    /// <summary>
    /// Special/custom runtime properties that come from a settings file.
    /// </summary>
    public void LoadRuntimeSettings()
    {
      // The runtimesettings value is a file path; an absent or empty value means there is nothing
      // to load.
      string rts = settings.Get("runtimesettings");

      if (rts == null || rts.Length <= 0)
        return;

      FileEntry2 f = new FileEntry2(rts);

      // A configured but missing file is a hard error rather than being silently skipped.
      if (!f.Exists())
        throw new Exception("Loading runtime settings failed. The file specified does not exist. File: " + rts + ".");

      string contents = Utility.ReadAllText(rts);

      //remove empty lines
      int start = 0;
      // Leading whitespace is skipped, and the next loop walks back over trailing whitespace, so
      // blank lines at either end never become empty entries.
      while (start < contents.Length)
      {
        char c = contents[start];

        if (!char.IsWhiteSpace(c))
          break;
        else
          start += 1;
      }

      int end = contents.Length - 1;
      while (end > start)
      {
        char c = contents[end];
        if (!char.IsWhiteSpace(c))
          break;
        else
          end -= 1;
      }

      // Each line becomes one connection-string entry by turning line breaks into semicolons:
      // "a=1\r\nb=2" becomes "a=1;b=2".
      contents = StringHelper.Slice(contents, start, end + 1).Replace("\r\n", "\n").Replace("\n", ";");
      DatePartMap u = DataTypeHelper.ParseConnectionString(contents);
      ObjectEnumerator it = u.GetIterator();
      while (it.HasNext())
      {
        string key = (string)it.NextItem();
        this.SetSetting(key, (string)u.Get(key));
      }
    }

    /// <summary>
    /// Adds the defaults of the connect script's inputs as properties.
    /// </summary>
    public void LoadDynamicProperties()
    {
      // Only runs when the library defaults declare HasDynamicProperty.
      if (!ExcelAdoDefaults.Settings.GetBool("HasDynamicProperty"))
        return;

      // This runs the connect script in Info mode, so Provider must already exist; Initialize
      // calls InitializeCacheProvider before this for that reason.
      ItemList<RSBItem> inputs = GetInputParameters();
      for (int i = 0; i < inputs.GetCount(); i++)
      {
        RSBItem input = inputs.GetAt(i);
        string name = input.GetAttr("info:name");
        if (name != null)
        {
          // Names are normalised the same way StoreSetting normalises keys so that the existence
          // check below matches user settings.
          name = Utility.RegexReplace(name.ToLower(), "\\s+", "");
          // Values the user supplied are never overwritten; only missing inputs get their script
          // default, and a missing default is stored as "".
          if (!settings.ContainsKey(name))
          {
            string def = input.GetAttr("info:default");
            settings.Put(name, def == null ? "" : def);
          }
        }
      }
    }

    public ItemList<RSBItem> GetInputParameters()
    {
      ItemList<RSBItem> result = new ItemList<RSBItem>();
      // The connect script counts as present when it exists under the location or as an embedded
      // resource, which is looked up by uppercased name.
      string file = MetadataHelper.SysConnectName + "." + MetadataHelper.RsdExtension;
      if (Utility.IsValidFile(Utility.CombinePath(GetLocation(), file)) || MetadataHelper.ResourceExists(file.ToUpper()))
      {
        // Passing true makes the path end in .rsd, and only items whose info:type is "input"
        // (ignoring case) are kept.
        ItemList<RSBItem> items = QueryTableSchema(MetadataHelper.SysConnectName, true);
        for (int i = 0; i < items.GetCount(); i++)
        {
          RSBItem item = items.GetAt(i);
          string type = item.GetAttr("info:type");
          if (type != null && StringHelper.EqualsIgnoreCase(type, "input"))
            result.Add(item);
        }
      }
      return result;
    }

    /// <summary>
    /// Gets the cache provider.
    /// </summary>
    public string GetCacheProvider()
    {
      string ret = null;
      ret = GetSetting("cacheprovider");
      // An absent or empty cacheprovider setting falls back to DefaultProvider.
      return ret != null && ret.Length > 0 ? ret : DefaultProvider;
    }

    /// <summary>
    /// Gets the cache connection.
    /// </summary>
    public string GetCacheConnectionString()
    {
      // An explicit cacheconnection always wins; only the default provider gets a connection
      // string derived from a file location.
      string connection = GetSetting("cacheconnection");

      if (Utility.IsNullOrEmpty(connection) && GetCacheProvider().ToLower().Equals(DefaultProvider.ToLower()))
      {
        // Without cachelocation, the computed default database path is written back as
        // cachelocation so later calls reuse the same file.
        connection = GetCacheLocation();
        if (Utility.IsNullOrEmpty(connection))
        {
          usingDefaultCacheLocation = true;
          connection = GetCacheDbFilePath();
          this.StoreSetting("cachelocation", connection);
        }

        // A location that is an existing directory gets the cache file name appended: "C:\data"
        // becomes "data source=file:C:\data\cache.db".
        if (Directory.Exists(connection))
          connection = connection + "\\" + cacheFileName;

        connection = "data source=file:" + connection;
      }
      // For a non-default provider with no cacheconnection, this returns whatever the setting held
      // (null or empty), and Initialize rejects that.
      return connection;
    }

    private void ValidateLocation()
    {
      // An empty location is accepted; only a configured location that fails the check throws.
      string sLocation = GetLocation();

      if (!Utility.IsNullOrEmpty(sLocation))
      {
        string folderName = Utility.GetFullPathSafe(sLocation);
        if (!Utility.IsValidFile(folderName))
        {
          throw new Exception("The file or the folder provided in the connection string does not exist. Location = " + sLocation);
        }
      }
    }

    /// <summary>
    /// Chooses the default cache database path: location plus cache.db when a location is set,
    /// otherwise a file named after the executing assembly.
    /// </summary>
    internal string GetCacheDbFilePath()
    {
      ValidateLocation();

      string ret = "";
      // ValidateLocation has already run, so a non-empty location here points at something that
      // passed its check.
      string sLocation = GetLocation();
      string folderName = Utility.GetFullPathSafe(sLocation);

      if (!Utility.IsNullOrEmpty(folderName))
      {
        return Utility.CombinePath(folderName, cacheFileName);
      }

      // The default cache file is named after this assembly; a write test next to it decides
      // whether it can be used, and a test file that the test created is deleted.
      string typename = "cache.db";
      bool worked = false;
      bool existed = false;

      FileStream f = null;
      try
      {
        try
        {
          Assembly me = Assembly.GetExecutingAssembly();
          // The file takes the assembly's simple name, so an assembly named Foo gives Foo.db.
          typename = me.GetName().Name + ".db";
          // Assemblies loaded from the global assembly cache skip the write test and always use
          // the application-data folder.
          if (!me.GlobalAssemblyCache)
          {
            ret = ResolveFile(typename, true);
            existed = File.Exists(ret);
            f = File.Open(ret, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            worked = true;
          }
        }
        catch (Exception)
        {
        }
      }
      finally
      {
        if (f != null)
        {
          f.Close();
          try
          {
            if (!existed)
              File.Delete(ret);
          }
          catch
          {
          }
        }
      }

      // When the assembly is in the global cache or the test fails, the file goes under an MelmeTro
      // folder in the user's application data; if that also fails the path is empty.
      if (!worked)
      {
        try
        {
          string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelmeTro");
          ret = Path.Combine(dir, typename);
          if (!Directory.Exists(dir))
          {
            Directory.CreateDirectory(dir);
          }
        }
        catch (Exception)
        {
          // When even the application-data folder cannot be prepared, the path is empty and no
          // cache file is used.
          ret = "";
        }
      }

      return ret;
    }

    public string GetCacheLocation()
    {
      // Absent values stay null; only a "~" prefix is resolved.
      string cachelocation = GetSetting("cachelocation");
      cachelocation = ResolveVirtualPath(cachelocation);
      return cachelocation;
    }

    /// <summary>
    /// Any conversion failure gives false, so malformed boolean settings read as off.
    /// </summary>
    private bool ParseBool(string s)
    {
      bool ret = false;
      try
      {
        ret = DortaRo.GetAsBool(s);
      }
      catch (Exception)
      {
      }
      return ret;
    }

    /// <summary>
    /// (from connection string) False is default if undefined.
    /// </summary>
    public bool IsCacheMetadataEnabled()
    {
      // Reads the key straight from the map; it matches because the constant is already lowercase.
      string currentProperty = settings.Get(MetadataSettingKey);
      if (currentProperty != null && currentProperty.Length > 0)
      {
        return ParseBool(currentProperty);
      }
      return false;
    }

    /// <summary>
    /// (from connection string) True is default if undefined.
    /// </summary>
    public bool AreMultipleSyncsEnabled()
    {
      // Multiple syncs stay enabled unless the setting parses to false.
      string currentProperty = GetSetting(EnableMultipleSyncsKey);
      bool ret = true;
      if (currentProperty != null && currentProperty.Length > 0)
      {
        ret = ParseBool(currentProperty);
      }
      return ret;
    }

    public string GetStoreUppercaseSetting()
    {
      return settings.Get(StoreUppercaseKey);
    }

    public string GetStoreLowercaseSetting()
    {
      return settings.Get(StoreLowercaseKey);
    }

    public string GetEnforcePrimaryKeysSetting()
    {
      return settings.Get(EnforcePrimaryKeysKey);
    }

    public bool IsOffline()
    {
      // When offline, GetOrLoadTables never runs the live column script and relies on the cache
      // database alone.
      bool currentProperty = ParseBool(GetSetting("offline"));
      return currentProperty;
    }

    internal ItemList<RSBItem> GetTableMetadata(string table)
    {
      ItemList<RSBItem> ret = GetColumnList(table);
      return ret;
    }

    /// <summary>
    /// Gets the verbosity of the log.
    /// </summary>
    public int GetVerbosity()
    {
      // Verbosity is 1 by default; only RSBException is caught here, and ParseIntOrDefault
      // supplies 1 for unparsable text.
      int ret = 1;
      try
      {
        string currentProperty = GetSetting("verbosity");
        if (currentProperty != null && !currentProperty.Equals(""))
          ret = Utility.ParseIntOrDefault(GetSetting("verbosity"), 1);
      }
      catch (RSBException)
      {
        ret = 1;
      }
      return ret;
    }

    public ItemList<RSBItem> GetColumns(string table)
    {
      // Uses the configured PseudoColumns pattern to decide which input items count as columns.
      return GetColumnsWithPattern(table, GetPseudoColumns());
    }

    public ItemList<RSBItem> GetColumnsWithPattern(string table, string pattern)
    {
      // Info mode returns the script's info items; FilterColumnItems then turns them into column
      // items.
      ItemList<RSBItem> items = QueryTableSchema(table, true);
      return FilterColumnItems(table, items, pattern);
    }

    /// <summary>
    /// Builds the column items of a script from its info items.
    /// </summary>
    public ItemList<RSBItem> FilterColumnItems(string table, ItemList<RSBItem> items, string pattern)
    {
      // Turns a script's info items into column items, keeping output and data fields and only
      // those inputs that the pattern rules select.
      ItemList<ColumnSpec> specs = MetadataHelper.FilterColumns(pattern, table);
      ItemList<RSBItem> result = new ItemList<RSBItem>();
      int ordinal = 0;

      for (int i = 0; i < items.GetCount(); i++)
      {
        string isList = "false";
        RSBItem item = items.GetAt(i);
        // The type is uppercased so that the checks below ignore case.
        string type = item.GetAttr("info:type").ToUpper();

        // Inputs are only columns when a spec from the pattern matches them, so plain parameters
        // stay out of the column list.
        if (!(type.Equals("OUTPUT") || type.Equals("DATA") || (type.Equals("INPUT") && MetadataHelper.MatchesInfoRule(specs, item))))
          continue;

        string name = item.GetAttr("info:name");
        // Wildcard input names are skipped except when the pattern is exactly "*=*", which
        // GetPseudoOrTableColumns uses to list every input.
        if (name.Contains("*") && !"*=*".Equals(pattern))
          continue;

        // A trailing "#" marks an array field: "tags#" becomes column "tags" with islist "true".
        if (name.EndsWith("#"))
        {
          name = StringHelper.Slice(name, 0, name.Length - 1);
          isList = "true";
        }

        string dataType = item.GetAttr("info:datatype");
        // A missing data type defaults to "string" before the ignoretypes mapping runs.
        if (dataType == null || dataType.Equals(""))
          dataType = "string";
        dataType = MapDataType(dataType);

        bool isKey = Utility.ParseBoolOrDefault(item.GetAttr("info:iskey"), false);
        bool isReadOnly = Utility.ParseBoolOrDefault(item.GetAttr("info:isreadonly"), false);
        string isNullable = item.GetAttr("info:isnullable");
        string description = item.GetAttr("info:description");
        if (description == null || description.Length <= 0)
          description = name;
        string properties = item.GetAttr("info:properties");
        string size = item.GetAttr("info:columnsize");
        // Size is resolved before scale because GetScale clamps against the final size, including
        // any max precision override.
        size = GetColumnSize(size, dataType);
        string scale = item.GetAttr("info:scale");
        scale = GetScale(size, scale, dataType);

        // The ordinal only advances for items that are kept, so columns are numbered without gaps.
        RSBItem column = MetadataHelper.BuildColumnItemFull(table, name, size, ordinal++, dataType, isKey, isReadOnly, isNullable, description, properties, scale);
        column.SetAttr("islist", isList);
        column.SetAttr("info:type", type);

        string other = item.GetAttr("info:other");
        if (other != null)
          column.SetAttr("other", other);

        string alias = item.GetAttr("info:alias");
        if (alias != null)
          column.SetAttr("alias", alias);

        string required = item.GetAttr("info:required");
        if (required != null)
          column.SetAttr("info:required", required);

        string reference = item.GetAttr("info:reference");
        if (reference != null)
          column.SetAttr("reference", reference);

        // Every "other:*" attribute is copied verbatim alongside the fixed attributes above.
        string[] otherAttrs = item.ListAttrs("other:*");
        for (int j = 0; j < otherAttrs.Length; j++)
          column.SetAttr(otherAttrs[j], item.GetAttr(otherAttrs[j]));

        result.Add(column);
      }

      return result;
    }

    public ItemList<RSBItem> GetTables()
    {
      // Returns the procedure scripts (.rsb), not the table scripts.
      return GetTableList(TableKind.Procedure);
    }

    public ItemList<RSBItem> QueryTableSchema(string table, bool isView)
    {
      DatePartMap parameters = new DatePartMap();
      parameters.Put("@info", "1");
      // The path ends in .rsd for views and .rsb otherwise unless the name already has an
      // extension; Info mode skips authentication.
      string path = GetCacheFilePath(table, isView);
      return ItemFactory.ToItemList(ExecuteQuery(path, parameters, 1, ExecuteMode.Info));
    }

    public ItemList<RSBItem> QueryTableSchemaOnly(string path)
    {
      DatePartMap parameters = new DatePartMap();
      parameters.Put("@info", "1");
      return ItemFactory.ToItemList(ExecuteQuery(path, parameters, 1, ExecuteMode.Info));
    }

    /// <summary>
    /// usesDataScript is a one-element array used as an out flag telling the caller whether the
    /// shared data script was chosen.
    /// </summary>
    public string ResolveCacheTableName(string table, bool isView, bool[] usesDataScript)
    {
      string file = table + "." + MetadataHelper.RsdExtension;
      string fullPath = Utility.CombinePath(GetLocation(), file);
      bool exists = new FileEntry2(fullPath).Exists() || MetadataHelper.ResourceExists(file);

      // A view with no script of its own under a data-source location is served by the sys data
      // script instead.
      if (!exists && isView && MetadataHelper.IsDataSource(GetLocation()))
      {
        usesDataScript[0] = true;
        return Utility.CombinePath(GetLocation(), MetadataHelper.SysDataName + "." + MetadataHelper.RsdExtension);
      }

      usesDataScript[0] = false;
      return GetCacheFilePath(table, isView);
    }

    /// <summary>
    /// Collects the function calls and constant values of the query's columns.
    /// </summary>
    public void LoadCacheTables(CacheDefinition query)
    {
      // Both maps are cleared first so columns from a previous query never leak into this one.
      functionCalls.Clear();
      columnValues.Clear();
      ItemList<ColumnAssignment> columns = null;

      // Columns come from a plain SELECT or from the SELECT feeding an INSERT; any other statement
      // leaves both maps empty.
      if (query.GetSelect() != null)
        columns = query.GetSelect().Columns;
      else if (query.GetInsert() != null && query.GetInsert().Select != null)
        columns = query.GetInsert().Select.Columns;

      if (columns == null)
        return;

      for (int i = 0; i < columns.GetCount(); i++)
      {
        ColumnAssignment column = columns.GetAt(i);
        // Function columns are stored as ready-built calls and constant columns as their values,
        // both under the uppercased column name.
        if (column is IdentityFunction)
          functionCalls.Put(column.Name.ToUpper(), SqlFunctionCall.Create((IdentityFunction)column, FunctionRegistry));
        else if (column.Kind == ParameterDirection2.Constant)
          columnValues.Put(column.Name.ToUpper(), column.Value);
      }
    }

    public SqlFunctionCall GetTableCache(string name)
    {
      // The lookup ignores case because LoadCacheTables stores uppercased names; unknown names
      // give null.
      string key = name.ToUpper();
      if (functionCalls.ContainsKey(key))
        return functionCalls.Get(key);
      return null;
    }

    public ColumnValueSpec GetProcedureCache(string name)
    {
      // Same case-insensitive lookup against the constant column values.
      string key = name.ToUpper();
      if (columnValues.ContainsKey(key))
        return columnValues.Get(key);
      return null;
    }

    public string GetCacheFilePath(string name, bool isView)
    {
      // A name without a dot gets .rsd for views and .rsb otherwise, so "Accounts" as a view
      // becomes "<location>/Accounts.rsd", while "cache_begin.rsb" is used as given.
      if (name.IndexOf('.') < 0)
        return CombinePath(GetLocation(), name) + (isView ? ".rsd" : ".rsb");
      return CombinePath(GetLocation(), name);
    }

    public static string CombinePath(string location, string name)
    {
      // One trailing "/" and a trailing "db.torratia" are removed from the location before joining.
      if (location.EndsWith("/"))
        location = StringHelper.Slice(location, 0, location.Length - 1);

      // Example: "C:/scripts/" with "a.rsd" gives "C:/scripts/a.rsd".
      if (location.EndsWith("db.torratia"))
        location = StringHelper.Slice(location, 0, location.Length - "db.torratia".Length);

      // A name that already starts with "/" is appended directly; with an empty location, the name
      // alone is returned.
      if (name.StartsWith("/"))
        return location + name;

      if (!Utility.IsNullOrEmpty(location))
        return location + "/" + name;

      return name;
    }

    /// <summary>
    /// Creates the script provider, looking for script assemblies next to the location.
    /// </summary>
    internal void InitializeCacheProvider()
    {
      string scriptFolder = null;
      try
      {
        // Script assemblies are looked for in the location itself first, then in its bin
        // subfolder; errors are discarded and leave no script folder.
        string location = Utility.GetFullPathSafe(GetLocation());
        if (!Utility.IsNullOrEmpty(location))
        {
          string binFolder = Utility.CombinePath(location, "bin");
          if (Utility.GetFilesInDirectory(location, "*.dll").Length != 0)
            scriptFolder = location;
          else if (Utility.CanAccessFile(binFolder) && Utility.GetFilesInDirectory(binFolder, "*.dll").Length != 0)
            scriptFolder = binFolder;
        }
      }
      catch (Exception)
      {
      }

      // A null script folder means no custom script assemblies are loaded.
      Provider = new CacheProvider2((string)null, scriptFolder);

      if (user != null && password != null)
        RequestWriter = new EngineProxy(user, password);
      else
        RequestWriter = new EngineProxy(Provider);
    }

    public void WriteCacheBegin(string table, SchemaBuilder schema, bool truncate)
    {
      // Every cache event method except WriteCacheInfo does nothing unless enablecacheevents
      // parses to true.
      if (!AreCacheEventsEnabled())
        return;

      // A new transaction id in year_month_day_hourminutesecond form is made even when the begin
      // script is missing, so later events still carry it.
      transactionId = DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
      string script = GetCacheFilePath("cache_begin.rsb", false);
      // Event scripts are optional and are looked up under the location; a missing file silently
      // skips the event.
      if (!Utility.IsValidFile(script))
        return;

      RSBItem input = RequestWriter.NewItem();
      input.SetAttr("tableName", table);
      input.SetAttr("transactionid", transactionId);
      input.SetAttr("truncate", truncate ? "true" : "false");
      for (int i = 0; i < schema.Columns.GetCount(); i++)
      {
        ColumnInfo column = schema.Columns.GetAt(i);
        // Column names and types are written as indexed attributes, one index per schema column.
        input.SetAttr("colName", column.GetColumnName(), i);
        input.SetAttr("colType", column.GetDataType(), i);
      }
      RequestWriter.SetInput(input);
      RequestWriter.ExecuteCommand(script);
    }

    public void WriteCacheEnd(string table, bool success)
    {
      if (!AreCacheEventsEnabled())
        return;

      string script = GetCacheFilePath("cache_end.rsb", false);
      if (!Utility.IsValidFile(script))
        return;

      RSBItem input = RequestWriter.NewItem();
      input.SetAttr("tableName", table);
      input.SetAttr("transactionid", transactionId);
      input.SetAttr("state", success ? "success" : "fail");
      // The id is cleared after it has been copied into the input, closing the transaction for
      // later events.
      transactionId = "";
      RequestWriter.SetInput(input);
      RequestWriter.ExecuteCommand(script);
    }

    public void WriteCacheInsert(string table, ProviderBase row)
    {
      if (!AreCacheEventsEnabled())
        return;

      string script = GetCacheFilePath("cache_insert.rsb", false);
      if (!Utility.IsValidFile(script))
        return;

      RSBItem input = RequestWriter.NewItem();
      input.SetAttr("tableName", table);
      input.SetAttr("transactionid", transactionId);
      // Each schema row describes one column, and the value is read from the row by the same
      // index.
      DataTable schema = row.ToTable();
      for (int i = 0; i < schema.Rows.Count; i++)
      {
        DataRow dataRow = schema.Rows[i];
        input.SetAttr("colName", dataRow[MetadataHelper.ColumnNameAttr] as string, i);
        input.SetAttr("colType", DataTypeHelper.GetTypeName(dataRow[MetadataHelper.SystemDataTypeAttr] as Type), i);
        object value = row.GetValue(i);
        // A null value gives colValue "" (string.Concat of null is empty) and colIsNull "True", so
        // nulls and empty strings can be told apart.
        input.SetAttr("colValue", string.Concat(value), i);
        input.SetAttr("colIsNull", (value == null).ToString(), i);
      }
      RequestWriter.SetInput(input);
      RequestWriter.ExecuteCommand(script);
    }

    public void WriteCacheDelete(string table, ProviderBase row)
    {
      if (!AreCacheEventsEnabled())
        return;

      string script = GetCacheFilePath("cache_delete.rsb", false);
      if (!Utility.IsValidFile(script))
        return;

      RSBItem input = RequestWriter.NewItem();
      input.SetAttr("tableName", table);
      input.SetAttr("transactionid", transactionId);
      for (int i = 0; i < row.ToTable().Rows.Count; i++)
      {
        DataRow dataRow = row.ToTable().Rows[i];
        input.SetAttr("colName", dataRow["ColumnName"].ToString(), i);
        input.SetAttr("colType", DataTypeHelper.GetTypeName((Type)dataRow["SystemDataType"]), i);
        object value = row.GetValue(i);
        // Unlike inserts, delete events send no null marker, so a null value and an empty string
        // look the same.
        input.SetAttr("colValue", value == null ? "" : value.ToString(), i);
      }
      RequestWriter.SetInput(input);
      RequestWriter.ExecuteCommand(script);
    }

    public void WriteCacheInfo(int type, string description)
    {
      // The engine is reset first, and this event is sent whether or not cache events are enabled.
      RequestWriter.ResetEngine();
      string script = GetCacheFilePath("cache_info.rsb", false);
      if (!Utility.IsValidFile(script))
        return;

      RSBItem input = RequestWriter.NewItem();
      input.SetAttr("transactionId", transactionId);
      // Type codes: 1 info, 2 error, 3 statement, 4 warning; any other code sends no type
      // attribute.
      switch (type)
      {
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
      input.SetAttr("description", description);
      RequestWriter.SetInput(input);
      RequestWriter.ExecuteCommand(script);
    }

    public void ReleaseProvider()
    {
      // Disposes the provider but keeps the reference.
      if (Provider != null)
        Provider.Dispose();
    }

    protected internal bool IsSchemaFile(string name)
    {
      // ".rsd" is matched without regard to case, and names without an extension never match.
      return GetExtensionLower(name).Equals(".rsd");
    }

    public ItemList<RSBItem> GetViews(string pattern)
    {
      return GetTableSchemaWithCache(TableKind.View, pattern, false);
    }

    public ItemList<RSBItem> GetTablesOnly(string pattern)
    {
      return GetTableSchemaWithCache(TableKind.Table, pattern, false);
    }

    public void TestConnection()
    {
      // When a query processor was set up in Initialize, testing is left to it and this returns at
      // once.
      if (queryProcessorCache != null)
        return;

      string file = MetadataHelper.SysConnectName + "." + MetadataHelper.RsdExtension;
      if (Utility.IsValidFile(Utility.CombinePath(GetLocation(), file)) || MetadataHelper.ResourceExists(file.ToUpper()))
      {
        string path = Utility.CombinePath(GetLocation(), file);
        // Connect mode copies every setting into the script parameters, so the connect script sees
        // the whole configuration.
        ExecuteQuery(path, (DatePartMap)null, 0, ExecuteMode.Connect);
      }
      else
      {
        // Providers without a connect script cannot be tested.
        throw new Exception("This provider does not support testing connections.");
      }
    }

    private string GetExtensionLower(string name)
    {
      string ext = GetExtension(name);
      return ext != null ? ext.ToLower() : ext;
    }

    private string GetExtension(string name)
    {
      if (name == null)
        return null;

      // The extension includes the dot: "a.RSD" gives ".RSD", and a name without a dot gives "".
      int index = name.LastIndexOf(".");
      if (index == -1)
        return "";

      return StringHelper.Slice(name, index, name.Length);
    }

    private bool AreCacheEventsEnabled()
    {
      bool ret = false;
      try
      {
        // A malformed value reads as disabled because the exception is discarded.
        ret = GetBoolSetting(EnableCacheEventsKey, false);
      }
      catch (Exception)
      {
      }
      return ret;
    }

    private bool GetBoolSetting(string key, bool def)
    {
      string val = settings.Get(key.ToLower());
      // Absent or empty values give the default; otherwise GetAsBool decides and may throw.
      return val == null || val.Length <= 0 ? def : DortaRo.GetAsBool(val);
    }

    /// <summary>
    /// Gets the driver property value.  If null, default is used instead.
    /// </summary>
    public string GetSettingOrDefault(string key, string def)
    {
      string ret = settings.Get(key.ToLower());
      // Only null falls back to the default; an empty string is returned as it stands.
      return ret == null ? def : ret;
    }

    /// <summary>
    /// List the connection string property names.
    /// </summary>
    public ItemList<string> GetSettingNames()
    {
      ItemList<string> ret = new ItemList<string>();
      // Lists the stored keys in their normalised lowercase, whitespace-free form.
      ObjectEnumerator it = settings.GetIterator();
      while (it.HasNext())
      {
        string propName = (string)it.NextItem();
        ret.Add(propName);
      }
      return ret;
    }

    public ObjectList ExecuteQuery(string path, DatePartMap parameters, int method, ExecuteMode mode)
    {
      // Runs a script, first making sure an OAuth access token exists when the mode needs
      // authentication.
      bool useOAuthForSchema = ExcelAdoDefaults.Settings.GetBool("UseOAuthForSchemaQuery");
      bool isMetadata = mode == ExecuteMode.Metadata;
      bool isInfo = mode == ExecuteMode.Info;
      // Info queries never authenticate, and metadata queries only do so when
      // UseOAuthForSchemaQuery is on.
      bool skipAuth = isInfo || isMetadata && !useOAuthForSchema;

      // Only runs when OAuth was requested, so connections without OAuth go straight to the
      // script.
      if (ConnectionGuard != null && ConnectionGuard.IsOAuthRequested() && !skipAuth)
        ConnectionGuard.EnsureAccessToken();

      return ExecuteQueryInternal(path, parameters, method, mode);
    }

    internal ObjectList ExecuteQueryInternal(string path, DatePartMap parameters, int method, ExecuteMode mode)
    {
      // A null parameter map is replaced, so callers may pass null.
      if (parameters == null)
        parameters = new DatePartMap();

      // Calling a query on a connection that was never opened triggers a full Initialize here.
      if (Provider == null)
        Initialize();

      // The provider is reset, then switched to raw output without escaping so values come back as
      // stored.
      Provider.Reset();
      ((OperationContext)Provider.GetContext()).GetContext().outputOptions.RawMode = true;
      ((OperationContext)Provider.GetContext()).GetContext().outputOptions.SkipEscaping = true;

      // An "@info" parameter switches the collector to info-only mode, which schema queries rely
      // on.
      bool infoOnly = false;
      if (parameters.Contains("@info"))
        infoOnly = true;

      ItemCollector collector = new ItemCollector(Provider.GetContext(), infoOnly);
      Provider.SetCollector(collector);

      if (settings != null)
      {
        // Connect mode starts the input from the endpoint item and adds every setting to the
        // parameters, overwriting same-named keys.
        if (mode == ExecuteMode.Connect)
        {
          RSBItem input = Provider.GetInputItem();
          input.CopyFrom(Provider.GetEndpointItem());
          ObjectEnumerator it = settings.GetIterator();
          while (it.HasNext())
          {
            string key = (string)it.NextItem();
            parameters.Put(key, settings.Get(key));
          }
        }

        // The array holds the AttributeProvider plus one slot for each cache that is set: with
        // Primary and Tertiary set, it has 3 entries.
        int count = 1;
        if (PrimaryCache != null)
        {
          CacheDefinition query = PrimaryCache.GetQuery();
          // A LIMIT on the primary query is noted in hasLimit.
          if (query.GetLimit() != null)
            hasLimit = true;
          count++;
        }
        if (SecondaryCache != null)
          count++;
        if (TertiaryCache != null)
          count++;

        RSBBasicItem[] providers = new RSBBasicItem[count];
        count = 0;
        providers[count++] = new AttributeProvider(this);
        if (PrimaryCache != null)
          providers[count++] = PrimaryCache;
        if (SecondaryCache != null)
          providers[count++] = SecondaryCache;
        if (TertiaryCache != null)
          providers[count++] = TertiaryCache;
        Provider.SetProviders(providers);
      }

      // Method codes become the @x-http-method parameter: 0 GET, 1 POST, 2 MERGE, 3 DELETE, 4
      // GETDELETED; other codes add none.
      switch (method)
      {
        case 0:
          parameters.Put("@x-http-method", "GET");
          break;
        case 1:
          parameters.Put("@x-http-method", "POST");
          break;
        case 2:
          parameters.Put("@x-http-method", "MERGE");
          break;
        case 3:
          parameters.Put("@x-http-method", "DELETE");
          break;
        case 4:
          parameters.Put("@x-http-method", "GETDELETED");
          break;
      }
      Provider.SetParameters(parameters);

      // Settings prefixed "pseudo:" become endpoint attributes without the prefix, so
      // "pseudo:region" sets "region".
      ObjectEnumerator keys = settings.GetIterator();
      ((ItemWrapper)Provider.GetEndpointItem()).SetWritable(true);
      while (keys.HasNext())
      {
        string key = (string)keys.NextItem();
        if (key.ToLower().StartsWith("pseudo:"))
        {
          string newkey = StringHelper.SliceFrom(key, "pseudo:".Length);
          Provider.GetEndpointItem().SetAttr(newkey, settings.Get(key));
        }
      }

      // The WHERE clause is evaluated before the script runs: false returns an empty result
      // without running anything, true drops the clause, and anything else replaces it with the
      // simplified condition, changing the stored query.
      if (mode == ExecuteMode.Query && PrimaryCache != null)
      {
        CacheDefinition query = PrimaryCache.GetQuery();
        if (query.GetSelect() != null && query.GetSelect().Where != null)
        {
          object result = query.GetSelect().Where.Evaluate();
          if (result.Equals(false))
            return new ObjectList();

          if (result.Equals(true))
            query.GetSelect().Where = null;
          else
            query.GetSelect().Where = (Condition)result;
        }

        // CREATE statements describe each column on the endpoint as "#"-suffixed repeated
        // attributes, one set per column in order.
        if (query.GetCreate() != null)
        {
          RSBItem endpoint = Provider.GetEndpointItem();
          ((ItemWrapper)endpoint).SetWritable(true);
          ItemList<ColumnDefinition> columns = query.GetCreate().Columns;
          for (int i = 0; i < columns.GetCount(); i++)
          {
            ColumnDefinition column = columns.GetAt(i);
            endpoint.SetAttr("columnname#", column.Name);
            endpoint.SetAttr("datatype#", column.DataType);
            endpoint.SetAttr("rsbdatatype#", column.GetRsbDataType());
            endpoint.SetAttr("iskey#", string.Concat(column.IsKey));
            endpoint.SetAttr("columnsize#", column.Size ?? "");
            endpoint.SetAttr("isnullable#", string.Concat(column.IsNullable));
            endpoint.SetAttr("columndefault#", column.DefaultValue ?? "");
            endpoint.SetAttr("autoincrement#", string.Concat(column.IsAutoIncrement));
          }
        }
      }

      // None mode and paths that exist run as given; otherwise the file name is looked for under
      // the resolved location, then in the embedded script store by uppercased name.
      if (mode == ExecuteMode.None || new FileEntry2(path).Exists())
      {
        Provider.RunScript(path);
      }
      else
      {
        string baseDir = ResolveFile(GetLocation(), false);
        string fileName = Utility.GetFileName(Provider.GetContext(), path);
        string objectName = Utility.GetFileNameWithoutExtension(Provider.GetContext(), path);
        string fullPath = Utility.CombinePath(baseDir, fileName);
        if (Utility.IsValidFile(fullPath))
        {
          Provider.RunScript(fullPath);
        }
        else
        {
          string script = ScriptStore.GetScript(fileName.ToUpper());
          // With no file and no embedded script, the object name (file name without extension) is
          // reported as invalid.
          if (Utility.IsNullOrEmpty(script))
            throw new Exception(Utility.FormatString("Invalid object name '{0}'.", new string[] { objectName }));

          RSBContext context = Provider.GetContext();
          RequestContext request = ((OperationContext)context).GetContext();
          ScriptParser parser = new ScriptParser((string)null);
          // Embedded scripts run with the location as their base path so any relative includes
          // resolve against it.
          request.GetOutputOptions().Embedded = true;
          request.GetOutputOptions().BasePath = GetLocation();
          parser.Load(baseDir, fileName, script, null, null);
          parser.Execute(request);
        }
      }

      // Items are taken before the collector and provider are reset, because the reset discards
      // them.
      lastItem = collector.GetLastItem();
      ObjectList items = collector.GetItems();
      collector.Reset();
      Provider.Reset();

      IsPageFull = false;
      if (MaxRowsPerPage != -1 && items.GetCount() > MaxRowsPerPage && mode == ExecuteMode.Query)
        IsPageFull = true;

      return items;
    }

    public void ClearLastPage()
    {
      PendingPage = null;
    }

    internal string BuildConnectionString(bool includePrivate)
    {
      // Keys are sorted so the same settings always yield the same string, which matters because
      // it serves as a cache key.
      StringBuilder sb = new StringBuilder();
      ObjectList keys = new ObjectList();
      ObjectEnumerator it = settings.GetIterator();
      while (it.HasNext())
      {
        string key = (string)it.NextItem();
        keys.Add(key);
      }
      keys.Sort();

      for (int i = 0; i < keys.GetCount(); i++)
      {
        string key = (string)keys.GetAt(i);
        string value = settings.Get(key);
        // Empty values and the connectionobject entry are always left out.
        if (value.Equals("") || key.Equals(ConnectionObjectKey))
          continue;

        // Keys starting with "_" are treated as private and only included when includePrivate is
        // true.
        if (!includePrivate && key.StartsWith("_"))
          continue;

        // Values are quoted with inner quotes doubled: a"b becomes "a""b", giving entries such as
        // location="C:/x".
        value = "\"" + value.Replace("\"", "\"\"") + "\"";
        if (sb.Length > 0)
          sb.Append(";");
        sb.Append(Utility.FormatString("{0}={1}", new string[] { key, value }));
      }

      return sb.ToString();
    }

    /// <summary>
    /// Remembers the next page to request, if the last item carries a paging token.
    /// </summary>
    public void RememberPage(RSBItem item, DatePartMap parameters, string path, ResultItem result)
    {
      // The paging token is read from the last item of a page.
      string token = item.GetAttr(CommandRunner.NextRowsToken);
      // A missing token, or the same token as the pending page, ends paging; the second case stops
      // a script that keeps returning one token from looping forever.
      if (token == null || token.Equals("") || PendingPage != null && token.Equals(PendingPage.Value))
      {
        PendingPage = null;
        return;
      }

      // The token is written into the caller's parameter map, which is stored with the page and
      // reused for the next request.
      parameters.Put(CommandRunner.NextRowsToken, token);
      ItemDescriptor page = new ItemDescriptor();
      page.Value = token;
      page.Source = parameters;
      page.Item = result;
      page.Key = path;
      PendingPage = page;
    }

    public ItemList<RSBItem> GetTableSchema(TableKind kind, string pattern)
    {
      return GetTableSchemaWithCache(kind, pattern, false);
    }

    public ItemList<RSBItem> GetTableSchemaWithCache(TableKind kind, string pattern, bool raw)
    {
      // Logging is always on for this path.
      return LoadTableSchema(kind, pattern, raw, true);
    }

    /// <summary>
    /// Lists tables or views matching a pattern, formatted or raw, from the schema cache or by
    /// rebuilding the whole list from scripts, the cache database and the sys script.
    /// </summary>
    public ItemList<RSBItem> LoadTableSchema(TableKind kind, string pattern, bool raw, bool log)
    {
      TextBuilder message = new TextBuilder();
      message.Append("Executed table schema query: Table Pattern: [" + pattern + "], ");
      long start = TimeUtil2.GetUnixMilliseconds();
      ItemList<RSBItem> result = new ItemList<RSBItem>();

      try
      {
        DatePartMap parameters = new DatePartMap();
        ItemList<RSBItem> tables = new ItemList<RSBItem>();
        ItemList<RSBItem> rawTables = new ItemList<RSBItem>();
        List<string> names = new List<string>();

        // The cache is used only when both the formatted and the raw entry exist for the exact
        // pattern, so wildcard patterns usually miss and take the full path.
        RSBItem cachedTable = GetCachedTable(connectionKey, pattern, MetadataTableBuilder.SearchMode.Formatted, kind, SchemaCacheSeconds);
        RSBItem cachedRaw = GetCachedTable(connectionKey, pattern, MetadataTableBuilder.SearchMode.Raw, kind, SchemaCacheSeconds);
        if (cachedTable != null && cachedRaw != null)
        {
          rawTables.Add(cachedRaw);
          tables.Add(cachedTable);
          names.Add(pattern.ToUpper());
        }

        if (!(tables.GetCount() > 0 && rawTables.GetCount() > 0))
        {
          string sysFile;
          string sysTable;
          // Views read the sys views script and every other kind reads the sys tables script.
          switch (kind)
          {
            case TableKind.View:
              sysFile = MetadataHelper.SysViewsName + "." + MetadataHelper.RsdExtension;
              sysTable = MetadataHelper.SysViewsName;
              break;
            default:
              sysFile = MetadataHelper.SysTablesName + "." + MetadataHelper.RsdExtension;
              sysTable = MetadataHelper.SysTablesName;
              break;
          }

          // Names from local and embedded scripts are recorded first, so sys script rows with the
          // same name are skipped and the scripts take precedence.
          ItemList<RSBItem> list = GetTableList(kind);
          for (int i = 0; i < list.GetCount(); i++)
          {
            RSBItem item = list.GetAt(i);
            string name = item.GetAttr(MetadataHelper.ItemTableNameKey);
            if (name != null && name.Length > 0)
            {
              RSBItem table = MetadataHelper.BuildTableItem(item.GetAttr(MetadataHelper.ItemTableNameKey), kind, item.GetAttr(MetadataHelper.PropertiesKey));
              tables.Add(table);
              rawTables.Add(item);
              names.Add(name.ToUpper());
            }
          }

          if (Utility.IsValidFile(Utility.CombinePath(GetLocation(), sysFile)) || MetadataHelper.ResourceExists(sysFile.ToUpper()))
          {
            string scriptPath = Utility.CombinePath(GetLocation(), sysFile);
            // The pattern is passed to the sys script as TableName so the script can narrow its
            // own results.
            if (!Utility.IsNullOrEmpty(pattern))
              parameters.Put("TableName", pattern);

            ItemList<RSBItem> sysItems = null;
            DbDialect dialect = null;
            try
            {
              // With cachemetadata on, stored rows are tried first; a read failure counts as no
              // rows.
              if (IsCacheMetadataEnabled())
              {
                dialect = CreateDialect(GetCacheProvider(), GetCacheConnectionString());
                try
                {
                  sysItems = ReadTableRows(dialect, sysTable, pattern);
                }
                catch (Exception)
                {
                  sysItems = null;
                }
              }

              // The sys script runs only when the cache database gave nothing, and its result is
              // then written back for the next call.
              if (sysItems == null || sysItems.GetCount() < 1)
              {
                ObjectList found = ExecuteQuery(scriptPath, parameters, 0, ExecuteMode.Metadata);
                sysItems = ItemFactory.ToItemList(found);
                if (IsCacheMetadataEnabled())
                {
                  try
                  {
                    InsertTableRows(dialect, sysTable, sysItems);
                  }
                  catch (Exception)
                  {
                  }
                }
              }
            }
            finally
            {
              // The dialect is closed even when the script throws.
              CloseDialect(dialect);
            }

            for (int i = 0; i < sysItems.GetCount(); i++)
            {
              RSBItem item = sysItems.GetAt(i);
              string name = item.GetAttr(MetadataHelper.ItemTableNameKey);
              if (name != null && name.Length > 0 && !names.Contains(name.ToUpper()))
              {
                string tableName = item.GetAttr(MetadataHelper.ItemTableNameKey);
                RSBItem table = MetadataHelper.BuildTableItem(tableName, kind, item.GetAttr(MetadataHelper.PropertiesKey));
                names.Add(tableName);
                tables.Add(table);
                rawTables.Add(item);
              }
            }
          }
        }

        // Sorting the names gives results in alphabetical order.
        names.Sort();
        string keyAttr = MetadataHelper.ItemTableNameKey;
        foreach (string name in names)
        {
          for (int i = 0; i < tables.GetCount(); i++)
          {
            RSBItem item = tables.GetAt(i);
            string itemName = item.GetAttr(keyAttr);
            // Each name matching per NameMatcher is cached under its own name even when it fails
            // the pattern; only items that also match the pattern (or all, with no pattern) go
            // into the result, and only the first such item per name.
            if (NameMatcher.Matches(itemName, name))
            {
              SetCachedTable(connectionKey, itemName, item, MetadataTableBuilder.SearchMode.Formatted, kind, SchemaCacheSeconds);
              if (!(Utility.IsNullOrEmpty(pattern) || NameMatcher.Matches(itemName, pattern)))
                continue;
              // The raw flag decides which list feeds the result; the other list is still cached.
              if (!raw)
                result.Add(item);
              break;
            }
          }

          for (int i = 0; i < rawTables.GetCount(); i++)
          {
            RSBItem item = rawTables.GetAt(i);
            string itemName = item.GetAttr(keyAttr);
            if (NameMatcher.Matches(itemName, name))
            {
              SetCachedTable(connectionKey, itemName, item, MetadataTableBuilder.SearchMode.Raw, kind, SchemaCacheSeconds);
              if (!(Utility.IsNullOrEmpty(pattern) || NameMatcher.Matches(itemName, pattern)))
                continue;
              if (raw)
                result.Add(item);
              break;
            }
          }
        }
      }
      catch (Exception e)
      {
        // Failures are logged when log is set and then rethrown.
        message.Append("Error: " + Utility.GetExceptionMessage(e));
        if (log)
          LogMessage(message.GetText(), 1);
        throw e;
      }

      long end = TimeUtil2.GetUnixMilliseconds();
      // The log line records the result count and elapsed milliseconds.
      message.Append("Success: " + result.GetCount() + " results (" + (end - start) + " ms)");
      if (log)
        LogMessage(message.GetText(), 1);
      return result;
    }

    /// <summary>
    /// Lists the local and embedded scripts of the given kind.
    /// </summary>
    public ItemList<RSBItem> GetTableList(TableKind kind)
    {
      // Table and View ask for .rsd scripts whose methods give the same kind; Procedure asks for
      // every non-.rsd script.
      bool filter = kind != TableKind.Procedure;
      ItemList<string> names = new ItemList<string>();
      ItemList<RSBItem> result = new ItemList<RSBItem>();
      ItemList<RSBItem> scripts = new ItemList<RSBItem>();

      // Local scripts are only scanned when a location is set.
      if (GetLocation() != null && GetLocation() != "")
        scripts = GetLocalScripts();

      for (int i = 0; i < scripts.GetCount(); i++)
      {
        RSBItem script = scripts.GetAt(i);
        string name = GetBaseName(script.GetAttr("rsb:filename"));
        bool isView = IsSchemaFile(script.GetAttr("rsb:filename"));

        if (filter && isView)
        {
          // Scripts whose exporter lists only GET are views, and those with more methods are
          // tables.
          TableKind scriptKind = GetTableKind(script.GetAttr("rsb:methods"));
          RSBItem table = ItemFactory.CreateEmptyItem();
          if (kind == scriptKind)
          {
            names.Add(name.ToUpper());
            table.SetAttr(MetadataHelper.ItemTableNameKey, name);
            table.SetAttr(MetadataHelper.PropertiesKey, script.GetAttr("rsb:properties"));
            result.Add(table);
          }
        }
        else if (!filter && !isView)
        {
          RSBItem table = ItemFactory.CreateEmptyItem();
          names.Add(name.ToUpper());
          table.SetAttr(MetadataHelper.ItemTableNameKey, name);
          table.SetAttr(MetadataHelper.PropertiesKey, script.GetAttr("rsb:properties"));
          result.Add(table);
        }
      }

      ItemList<RSBItem> embedded = GetEmbeddedScripts();
      for (int i = 0; i < embedded.GetCount(); i++)
      {
        string embeddedName = embedded.GetAt(i).GetAttr("embeddedname");
        // Embedded scripts whose name a local script already uses are skipped, and so are SYS_
        // scripts, so local files override the embedded ones.
        if (names.Contains(GetBaseName(embeddedName.ToUpper())))
          continue;

        if (embeddedName.ToUpper().StartsWith("SYS_"))
          continue;

        // Embedded names end in uppercase ".RSD" or ".RSB" because GetEmbeddedScripts appends them
        // that way.
        if (filter && embeddedName.EndsWith(".RSD"))
        {
          RSBItem table = ItemFactory.CreateEmptyItem();
          TableKind scriptKind = GetTableKind(embedded.GetAt(i).GetAttr("info:methods"));
          if (kind == scriptKind)
          {
            names.Add(GetBaseName(embeddedName).ToUpper());
            table.SetAttr(MetadataHelper.ItemTableNameKey, GetBaseName(embeddedName));
            table.SetAttr(MetadataHelper.PropertiesKey, embedded.GetAt(i).GetAttr("info:properties"));
            result.Add(table);
          }
        }
        else if (!filter && !embeddedName.EndsWith(".RSD"))
        {
          RSBItem table = ItemFactory.CreateEmptyItem();
          names.Add(GetBaseName(embeddedName).ToUpper());
          table.SetAttr(MetadataHelper.ItemTableNameKey, GetBaseName(embeddedName));
          table.SetAttr(MetadataHelper.PropertiesKey, embedded.GetAt(i).GetAttr("info:properties"));
          result.Add(table);
        }
      }

      return result;
    }

    private ItemList<RSBItem> GetEmbeddedScripts()
    {
      DatePartMap parameters = new DatePartMap();
      ItemList<RSBItem> result = new ItemList<RSBItem>();
      // Every embedded .RSD or .RSB script runs once in Info mode to read its info:name.
      string[] scriptNames = ScriptStore.GetScriptNames();
      parameters.Put("@info", "1");

      foreach (string scriptName in scriptNames)
      {
        if (scriptName.EndsWith(".RSD") || scriptName.EndsWith(".RSB"))
        {
          // The script name is passed as the path; since no such file exists, ExecuteQueryInternal
          // falls back to the embedded store.
          ObjectList found = ExecuteQuery(scriptName, parameters, 1, ExecuteMode.Info);
          RSBItem info = (RSBItem)found.GetItem(0);
          string embeddedName = info.GetAttr("info:name");
          // Spaces are removed and the store's extension appended: info name "My Table" from an
          // .RSD script becomes "MyTable.RSD".
          embeddedName = embeddedName.Replace(" ", "");
          if (scriptName.EndsWith(".RSD"))
            embeddedName += ".RSD";
          else
            embeddedName += ".RSB";
          info.SetAttr("embeddedname", embeddedName);
          result.Add(info);
        }
      }

      return result;
    }

    private string GetBaseName(string fileName)
    {
      // Both directory and extension are stripped.
      return Path.GetFileNameWithoutExtension(fileName);
    }

    /// <summary>
    /// Scripts supporting only GET are views; scripts supporting more are tables.
    /// </summary>
    private TableKind GetTableKind(string methods)
    {
      // A script with no method list counts as a view.
      ObjectList list = new ObjectList();
      if (methods == null || methods == "")
        return TableKind.View;

      // A single method must be GET; anything else is rejected as illegal.
      if (!methods.Contains(","))
      {
        if (StringHelper.EqualsIgnoreCase(methods, "GET"))
          return TableKind.View;
        throw new RSBException("", "Illegal method " + methods + " found in script.");
      }

      string[] parts = Utility.SplitTrimmedBy(methods, true, ", ");
      foreach (string part in parts)
        list.Add(part.ToUpper());

      // A list without GET is illegal; "POST, PUT" throws, while "GET, POST" is a table.
      if (!list.Contains("GET"))
        throw new RSBException("", "Illegal method " + methods + " found in script.");

      return list.GetCount() > 1 ? TableKind.Table : TableKind.View;
    }

    private ItemList<RSBItem> GetLocalScripts()
    {
      // Only the location folder itself is scanned; an empty location gives no scripts.
      string folder = Utility.GetFullPathSafe(GetLocation());
      ItemList<RSBItem> result = new ItemList<RSBItem>();
      if (folder == null || folder.Equals(""))
        return result;

      DirectoryInfo dir = new DirectoryInfo(folder);
      FileInfo[] files = dir.GetFiles("*.*");
      foreach (FileInfo file in files)
      {
        string name = file.Name.ToLower();
        // Names are compared in lowercase, and files starting with the sys prefix are excluded so
        // system scripts never show up as tables.
        if ((name.EndsWith(".rsb") || name.EndsWith(".rsd")) && !name.StartsWith(MetadataHelper.SysPrefix))
        {
          RSBItem item = ItemFactory.CreateEmptyItem();
          item.SetAttr("rsb:fullpath", file.FullName);
          item.SetAttr("rsb:filename", file.Name);
          result.Add(item);
        }
      }

      for (int i = 0; i < result.GetCount(); i++)
      {
        RSBItem item = result.GetAt(i);
        string path = item.GetAttr("rsb:fullpath");
        // Each script is parsed to read its exporter; scripts without an exporter have no methods
        // and therefore count as views.
        ScriptParser parser = new ScriptParser(path);
        parser.Parse();
        OperationExporter exporter = parser.Document.GetExporter();
        if (exporter != null)
        {
          item.SetAttr("rsb:methods", exporter.SupportedMethods);
          item.SetAttr("rsb:properties", exporter.PropertiesText);
        }
      }

      return result;
    }

    public ItemList<RSBItem> GetColumnList(string table)
    {
      return LoadColumns(table, MetadataTableBuilder.SearchMode.Formatted);
    }

    public ItemList<RSBItem> GetPseudoOrTableColumns(string table)
    {
      // Script-backed tables report their input columns, while system tables report the pseudo
      // column names from the library defaults.
      SourceKind source = MetadataHelper.ResolveSourceKind(GetLocation(), table);
      ItemList<RSBItem> result = new ItemList<RSBItem>();

      if (source == SourceKind.Script)
      {
        // The "*=*" pattern keeps every input, including wildcard names, before the filter keeps
        // the INPUT ones.
        ItemList<RSBItem> columns = GetColumnsWithPattern(table, "*=*");
        for (int i = 0; i < columns.GetCount(); i++)
        {
          RSBItem column = columns.GetAt(i);
          string type = column.GetAttr("info:type");
          if ("INPUT".Equals(type.ToUpper()))
            result.Add(column);
        }
      }
      else if (source == SourceKind.SystemTable)
      {
        string pseudo = ExcelAdoDefaults.Settings.GetString("PseudoColumns");
        string[] names = Utility.SplitTrimmedBy(pseudo, true, ",");
        foreach (string name in names)
          result.Add(MetadataHelper.BuildColumnItem(table, name, 0, "string", false, false));
      }

      return result;
    }

    public ItemList<RSBItem> GetColumnsByMode(string table, int mode)
    {
      MetadataTableBuilder.SearchMode searchMode = MetadataTableBuilder.SearchMode.Formatted;
      // 0 asks for formatted columns, 1 for raw rows, and any other value falls back to formatted.
      if (mode == 0)
        searchMode = MetadataTableBuilder.SearchMode.Formatted;
      else if (mode == 1)
        searchMode = MetadataTableBuilder.SearchMode.Raw;
      return LoadColumns(table, searchMode);
    }

    /// <summary>
    /// Loads a table's columns from the schema cache, or rebuilds them from the sys columns script
    /// or the table's own script, and fills both caches along the way.
    /// </summary>
    public ItemList<RSBItem> LoadColumns(string table, MetadataTableBuilder.SearchMode mode)
    {
      TextBuilder message = new TextBuilder();
      message.Append("Executed column schema query: [" + table + "]. ");
      long start = TimeUtil2.GetUnixMilliseconds();
      ItemList<RSBItem> result = null;
      ItemList<RSBItem> formatted = null;
      ItemList<RSBItem> rawItems = null;

      try
      {
        formatted = GetCachedColumns(connectionKey, table, MetadataTableBuilder.SearchMode.Formatted, SchemaCacheSeconds);
        rawItems = GetCachedColumns(connectionKey, table, MetadataTableBuilder.SearchMode.Raw, SchemaCacheSeconds);
        // The cache is used only when both the formatted and the raw list are present.
        if (formatted != null && rawItems != null)
        {
          // The primary cache gets the raw rows in cachedRows and the formatted columns in
          // rowIndex, keyed by lowercased table name.
          if (PrimaryCache != null)
          {
            PrimaryCache.cachedRows.Put(table.ToLower(), rawItems);
            PrimaryCache.rowIndex.Put(table.ToLower(), formatted);
          }
          result = mode == MetadataTableBuilder.SearchMode.Formatted ? formatted : rawItems;
        }
        else
        {
          ItemList<RSBItem> columns = new ItemList<RSBItem>();
          ItemList<RSBItem> source = new ItemList<RSBItem>();
          SourceKind kind = MetadataHelper.ResolveSourceKind(GetLocation(), table);
          // System tables read raw rows from sys_tablecolumns and format them; script tables use
          // one list for both.
          if (kind == SourceKind.SystemTable)
          {
            source = GetOrLoadTables(table);
            columns = BuildColumnItems(table, source);
          }
          else if (kind == SourceKind.Script)
          {
            columns = GetColumns(table);
            source = columns;
          }

          if (PrimaryCache != null)
          {
            PrimaryCache.cachedRows.Put(table.ToLower(), source);
            PrimaryCache.rowIndex.Put(table.ToLower(), columns);
          }
          // SetCachedColumns skips empty lists, so a table that has no columns is not cached.
          SetCachedColumns(connectionKey, table, columns, MetadataTableBuilder.SearchMode.Formatted, SchemaCacheSeconds);
          SetCachedColumns(connectionKey, table, source, MetadataTableBuilder.SearchMode.Raw, SchemaCacheSeconds);
          result = mode == MetadataTableBuilder.SearchMode.Raw ? source : columns;
        }

        // A table with no columns is treated as an error, which is logged and rethrown.
        if (!(result.GetCount() > 0))
          throw new Exception("Unable to retrieve columns for table [" + table + "].");
      }
      catch (Exception e)
      {
        message.Append("Error: " + Utility.GetExceptionMessage(e));
        LogMessage(message.GetText(), 1);
        throw e;
      }

      long end = TimeUtil2.GetUnixMilliseconds();
      message.Append("Success: " + result.GetCount() + " results (" + (end - start) + " ms)");
      LogMessage(message.GetText(), 1);
      return result;
    }

    /// <summary>
    /// Gets the key and foreign key columns of a table.
    /// </summary>
    public ItemList<RSBItem> GetColumnItems(string table, MetadataTableBuilder.SearchMode mode)
    {
      // Keeps only key columns and columns carrying a reference, describing each as a key item.
      ItemList<RSBItem> columns = LoadColumns(table, mode);
      ItemList<RSBItem> result = new ItemList<RSBItem>();

      for (int i = 0; i < columns.GetCount(); i++)
      {
        RSBItem column = columns.GetAt(i);
        bool isKey = Utility.ParseBoolOrDefault(column.GetAttr(MetadataHelper.IsKeyAttr), false);
        string reference = column.GetAttr(MetadataHelper.ReferenceAttr);
        bool hasReference = !Utility.IsNullOrEmpty(reference);

        // A reference must be "table.column": "Orders.Id" gives referenced table "Orders" and
        // column "Id"; without a dot it is logged and rejected.
        if (hasReference && reference.IndexOf(".") == -1)
        {
          string error = "Reference (" + reference + ") doesn't contain tablename and colname.";
          LogMessage(error, 1);
          throw new Exception(error);
        }

        if (isKey || hasReference)
        {
          RSBItem key = ItemFactory.CreateEmptyItem();
          key.SetAttr(MetadataHelper.TableNameAttr, column.GetAttr(MetadataHelper.TableNameAttr));
          key.SetAttr(MetadataHelper.ColumnNameAttr, column.GetAttr(MetadataHelper.ColumnNameAttr));
          key.SetAttr(MetadataHelper.IsKeyAttr, column.GetAttr(MetadataHelper.IsKeyAttr));
          if (hasReference)
          {
            key.SetAttr(MetadataHelper.IsForeignKeyAttr, "True");
            key.SetAttr(MetadataHelper.ReferencedTableNameAttr, Utility.SplitTrimmed(reference, ".")[0]);
            key.SetAttr(MetadataHelper.ReferencedColumnNameAttr, Utility.SplitTrimmed(reference, ".")[1]);
          }
          result.Add(key);
        }
      }

      return result;
    }

    public ItemList<RSBItem> BuildColumnItems(string table, ItemList<RSBItem> items)
    {
      ItemList<RSBItem> result = new ItemList<RSBItem>();
      int ordinal = 0;

      for (int i = 0; i < items.GetCount(); i++)
      {
        RSBItem item = items.GetAt(i);
        // Builds formatted columns from raw sys column rows, mapping ignored types to string
        // first.
        string dataType = item.GetAttr(MetadataHelper.SystemDataTypeAttr);
        dataType = MapDataType(dataType);

        // Scale is taken from the first attribute present among decimal digits, numeric scale and
        // "scale".
        string scale = item.GetAttr(MetadataHelper.DecimalDigitsKey);
        if (scale == null)
          scale = item.GetAttr(MetadataHelper.NumericScaleAttr);
        if (scale == null)
          scale = item.GetAttr("scale");

        string size = item.GetAttr(MetadataHelper.ColumnSizeAttr);
        // Size is resolved before scale, as in FilterColumnItems, so scale clamps against the
        // final size.
        size = GetColumnSize(size, dataType);
        scale = GetScale(size, scale, dataType);

        string isNullable = item.GetAttr(MetadataHelper.IsNullableAttr);
        // A second nullable attribute is the fallback when the first is missing.
        if (isNullable == null)
          isNullable = item.GetAttr(MetadataHelper.IsNullableKey);

        RSBItem column = MetadataHelper.BuildColumnItemFull(table, item.GetAttr(MetadataHelper.ColumnNameAttr), size, ordinal++, dataType,
          Utility.ParseBoolOrDefault(item.GetAttr(MetadataHelper.IsKeyAttr), false),
          Utility.ParseBoolOrDefault(item.GetAttr(MetadataHelper.IsReadOnlyAttr), false),
          isNullable, item.GetAttr(MetadataHelper.DescriptionAttr), item.GetAttr(MetadataHelper.PropertiesAttr), scale);
        column.SetAttr(MetadataHelper.ReferenceAttr, item.GetAttr(MetadataHelper.ReferenceAttr));
        result.Add(column);
      }

      return result;
    }

    /// <summary>
    /// Returns the raw column rows of one table, preferring the cache database and falling back to
    /// the sys columns script.
    /// </summary>
    public ItemList<RSBItem> GetOrLoadTables(string table)
    {
      ItemList<RSBItem> result = new ItemList<RSBItem>();
      string file = MetadataHelper.SysTableColumnsName + "." + MetadataHelper.RsdExtension;
      string path = Utility.CombinePath(GetLocation(), file);
      DatePartMap parameters = new DatePartMap();
      parameters.Put("TableName", table);
      DbDialect dialect = null;

      try
      {
        if (IsCacheMetadataEnabled())
        {
          dialect = CreateDialect(GetCacheProvider(), GetCacheConnectionString());
          try
          {
            result = ReadTableRows(dialect, MetadataHelper.SysTableColumnsName, table);
          }
          catch (Exception)
          {
          }
        }

        // Offline connections never run the live script, so an empty cache gives no columns and
        // LoadColumns then throws.
        if ((result == null || result.GetCount() == 0) && !IsOffline())
        {
          ObjectList found = ExecuteQuery(path, parameters, 0, ExecuteMode.Metadata);
          result = ItemFactory.ToItemList(found);
          if (IsCacheMetadataEnabled())
          {
            // Each row is stamped with the table name so later ReadTableRows calls can filter on
            // it.
            for (int i = 0; i < result.GetCount(); i++)
              result.GetAt(i).SetAttr("tablename", table);

            try
            {
              // Replacing deletes this table's old rows before inserting, so stored rows never
              // pile up across loads.
              ReplaceTableRows(dialect, MetadataHelper.SysTableColumnsName, result, table);
            }
            catch (Exception)
            {
            }
          }
        }
      }
      finally
      {
        CloseDialect(dialect);
      }

      return result;
    }

    /// <summary>
    /// Runs the optional disconnect script; failures are logged and swallowed so closing continues.
    /// </summary>
    private void RunDisconnectScript()
    {
      TextBuilder message = new TextBuilder();
      message.Append("Executed sys_disconnect: ");
      long start = TimeUtil2.GetUnixMilliseconds();
      string file = MetadataHelper.SysDisconnectName + "." + MetadataHelper.RsdExtension;

      if (Utility.IsValidFile(Utility.CombinePath(GetLocation(), file)) || MetadataHelper.ResourceExists(file.ToUpper()))
      {
        string path = Utility.CombinePath(GetLocation(), file);
        DatePartMap parameters = new DatePartMap();
        try
        {
          ExecuteQuery(path, parameters, 0, ExecuteMode.Disconnect);
        }
        catch (Exception e)
        {
          message.Append(" Error: " + Utility.GetExceptionMessage(e));
          LogMessage(message.GetText(), 1);
          return;
        }
      }

      // Success is logged even when there is no disconnect script to run.
      long end = TimeUtil2.GetUnixMilliseconds();
      message.Append("Success: (" + (end - start) + " ms)");
      LogMessage(message.GetText(), 1);
    }

    private void CloseDialect(DbDialect dialect)
    {
      if (dialect != null)
        dialect.Close();
    }

    /// <summary>
    /// Returns false instead of throwing on any failure, leaving the caller to use the freshly
    /// queried rows.
    /// </summary>
    protected internal bool ReplaceTableRows(DbDialect dialect, string table, ItemList<RSBItem> rows, string filter)
    {
      bool done = false;
      if (!(dialect != null && rows != null && rows.GetCount() != 0 && table != null && !table.Equals("")))
        return done;

      try
      {
        if (DialectCommands.TableExists(dialect, table))
        {
          // Quotes are doubled before embedding: O'Brien becomes 'O''Brien'.
          if (filter != null && filter.Length > 0)
            filter = "tablename = '" + filter.Replace("'", "''") + "'";

          string sql = Utility.FormatString("DELETE FROM {0} WHERE ({1})", new string[] { dialect.QuoteIdentifier(table), filter });
          DialectCommands.Execute(dialect, sql);
        }
        // Inserting also creates the table when it does not exist yet.
        done = InsertTableRows(dialect, table, rows);
      }
      catch (Exception)
      {
        done = false;
      }

      return done;
    }

    /// <summary>
    /// Stores rows as text in a table whose columns come from the first row's attributes, creating
    /// the table when missing.
    /// </summary>
    private bool InsertTableRows(DbDialect dialect, string table, ItemList<RSBItem> rows)
    {
      bool done = false;
      string marker = dialect.GetParameterPrefix();
      int index = 1;

      if (!(dialect != null && rows != null && rows.GetCount() != 0 && table != null && !table.Equals("")))
        return done;

      try
      {
        string definitions = "";
        string columns = "";
        string values = "";
        ObjectList names = new ObjectList();

        // The first row fixes the column set and order for every row, and each column is typed as
        // a string of length 2000.
        string[] attrs = rows.GetAt(0).ListAttrs();
        foreach (string attr in attrs)
        {
          if (!columns.Equals(""))
          {
            definitions += ",";
            columns += ",";
            values += ",";
          }
          names.Add(attr);
          definitions += dialect.QuoteIdentifier(attr) + " " + dialect.GetColumnType("string", 2000);
          columns += dialect.QuoteIdentifier(attr);
          // Placeholders are numbered with the dialect's prefix: with three attributes, the values
          // read prefix+p1, prefix+p2, prefix+p3.
          values += marker + "p" + index++;
        }

        string insert = "INSERT INTO " + dialect.QuoteIdentifier(table) + " (" + columns + ") VALUES (" + values + ")";
        string create = "CREATE TABLE " + dialect.QuoteIdentifier(table) + " (" + definitions + ")";

        if (!DialectCommands.TableExists(dialect, table))
          DialectCommands.Execute(dialect, create);

        for (int i = 0; i < rows.GetCount(); i++)
        {
          RSBItem row = rows.GetAt(i);
          ObjectList rowValues = new ObjectList();
          for (int j = 0; j < names.GetCount(); j++)
          {
            string name = (string)names.GetItem(j);
            rowValues.Add(row.GetAttr(name));
          }
          // Values are bound as parameters in the first row's column order.
          DialectCommands.ExecuteWithParameters(dialect, insert, rowValues);
        }
        done = true;
      }
      catch (Exception)
      {
        // A failed insert drops the table so that a partial copy is not read back later.
        if (dialect != null)
          DialectCommands.DropTable(dialect, table);
      }

      return done;
    }

    /// <summary>
    /// Returns null for bad arguments, an empty list when the table does not exist, and otherwise
    /// every matching row as a writable item.
    /// </summary>
    private ItemList<RSBItem> ReadTableRows(DbDialect dialect, string table, string filter)
    {
      ItemList<RSBItem> rows = new ItemList<RSBItem>();
      if (!(table != null && table.Length != 0 && dialect != null))
        return null;

      try
      {
        if (DialectCommands.TableExists(dialect, table))
        {
          if (filter != null && filter.Length > 0)
            filter = dialect.QuoteIdentifier("tablename") + "= '" + filter.Replace("'", "''") + "'";

          string sql = DialectCommands.BuildSelect(dialect, table, filter);
          dialect.Prepare(sql, false);
          dialect.ExecuteReader();
          while (dialect.Read())
          {
            ItemWrapper wrapper = new ItemWrapper(new RsbItem());
            wrapper.SetWritable(true);
            RSBItem row = wrapper;
            int count = dialect.GetFieldCount();
            for (int i = 0; i < count; i++)
            {
              object value = dialect.GetValue(i);
              // Database nulls become empty strings, so every attribute is text.
              if (value == null || value == DBNull.Value)
                value = "";
              row.SetAttr(dialect.GetName(i), value.ToString());
            }
            rows.Add(row);
          }
        }
      }
      catch (Exception)
      {
        // A read failure empties the result and drops the table so the next load rebuilds it from
        // the script.
        rows.Clear();
        try
        {
          DialectCommands.DropTable(dialect, table);
        }
        catch (Exception)
        {
        }
      }

      return rows;
    }

    private DbDialect CreateDialect(string provider, string connection)
    {
      DbDialect dialect = null;
      try
      {
        // Returns null instead of throwing, and callers treat null as a cache database that is not
        // available.
        dialect = DialectCommands.Create(provider, connection);
      }
      catch (Exception)
      {
        dialect = null;
      }
      return dialect;
    }

    /// <summary>
    /// Opens the connection.
    /// </summary>
    public void Open()
    {
      // Failures are logged at level 3 and rethrown.
      try
      {
        Initialize();
      }
      catch (Exception e)
      {
        LogMessage("Connection failed to open.", 3);
        throw e;
      }
      LogMessage("Connection opened successfully.", 3);
    }

    /// <summary>
    /// Loads the settings and prepares the cache, query cache and functions.
    /// </summary>
    public void Initialize()
    {
      // Initialize order matters: settings files, then runtime settings (which override them),
      // then the provider, which LoadDynamicProperties needs to run the connect script.
      ValidateLocation();
      metadataBuilder = new MetadataTableBuilder(this);
      ConnectionGuard = new OAuthManager(this);
      LoadSettingsFiles();
      LoadRuntimeSettings();
      InitializeCacheProvider();
      LoadDynamicProperties();

      string provider = GetCacheProvider();
      string connection = GetCacheConnectionString();

      // A non-default provider must come with a cache connection string.
      if (!(StringHelper.EqualsIgnoreCase(provider, DefaultProvider) || !Utility.IsNullOrEmpty(connection)))
        throw new Exception("You must provide the cache connection.");

      if (!Utility.IsNullOrEmpty(connection))
        MainConnection = CreateCacheProvider();

      // The key is built after all settings are loaded, and private "_" keys are excluded, so it
      // reflects the full public configuration.
      connectionKey = BuildConnectionString(false);

      string processor = ExcelAdoDefaults.Settings.GetString("QueryProcessor");
      if (!processor.Equals(""))
      {
        // A query processor cache is taken from the pool, given this connection's settings and
        // logging, and opened.
        queryProcessorCache = CacheItemPool.TakeCacheItem().CreateCache(settings);
        queryProcessorCache.SetOwner(this);
        queryProcessorCache.LogSink = this;
        queryProcessorCache.OpenConnection();
      }

      string value = GetSetting("querycache");
      if (value != null && value.Length > 0)
      {
        // querycache must be an integer; a positive value turns on a query cache store shared by
        // connection key.
        QueryCacheSize = 0;
        try
        {
          QueryCacheSize = int.Parse(value);
        }
        catch (Exception)
        {
          throw new Exception("You must provide a numeric value for QueryCache.");
        }

        if (QueryCacheSize > 0)
        {
          QueryCacheStore = QueryCacheManager.Get(connectionKey);
          if (QueryCacheStore == null)
            QueryCacheStore = QueryCacheManager.GetOrCreate(connectionKey);
        }
      }

      value = GetSetting("schemacacheduration");
      if (value != null && value.Length > 0)
      {
        // schemacacheduration is in seconds, and 0 turns schema caching off.
        SchemaCacheSeconds = 0;
        try
        {
          SchemaCacheSeconds = int.Parse(value);
        }
        catch (Exception)
        {
          throw new Exception("You must provide a numeric value for SchemaCache.");
        }
      }

      if (settings.ContainsKey("emptyvaluemode"))
        EmptyValueMode = CacheMode.ParseEmpty(settings.Get("emptyvaluemode"));

      if (settings.ContainsKey("nullvaluemode"))
        NullValueMode = CacheMode.ParseNull(settings.Get("nullvaluemode"));

      string maxConnections = settings.Get("maxconnections");
      if (maxConnections != null && maxConnections.Length > 0)
      {
        try
        {
          int max = int.Parse(maxConnections);
          // maxconnections sets a limit on the shared ConnectionPool, not just on this connection.
          ConnectionPool.SetMaxConnections(max);
        }
        catch (Exception)
        {
          throw new Exception("You must provide an integer value for MaxConnections.");
        }
      }

      // Functions are registered before the connection joins the pool and is marked initialized.
      RegisterFunctions();
      ConnectionPool.Instance().Add(CacheProviderKey, this);
      initialized = true;
    }

    private ProviderKind GetCacheDbType()
    {
      // An absent cachedbtype means Generic; recognised names are matched without regard to case.
      string prov = settings.Get("cachedbtype");
      ProviderKind ret = ProviderKind.Generic;
      if (prov == null || prov.Length <= 0)
        return ret;

      if (StringHelper.EqualsIgnoreCase(prov, "MySQL"))
      {
        return ProviderKind.MySql;
      }
      else if (StringHelper.EqualsIgnoreCase(prov, "SQLServer"))
      {
        return ProviderKind.SqlServer;
      }
      else if (StringHelper.EqualsIgnoreCase(prov, "Oracle"))
      {
        return ProviderKind.Oracle;
      }
      else if (StringHelper.EqualsIgnoreCase(prov, "PostgreSQL"))
      {
        return ProviderKind.PostgreSql;
      }
      else if (StringHelper.EqualsIgnoreCase(prov, "Generic"))
      {
        return ProviderKind.Generic;
      }
      else
      {
        // Any other value throws and lists the accepted names.
        throw new Exception("Unrecognized 'Cache DB Type' value encountered: [" + prov + "]. Possible values are: 'MySQL', 'SQLServer', 'Oracle' and 'Generic'.");
      }
    }

    internal TableCache CreateTempDatabase()
    {
      string loc = GetSetting("tempdblocation");
      string ret;
      try
      {
        // Without tempdblocation, the temp database lives in memory (":memory:").
        if (loc == null || loc.Length <= 0)
          loc = ":memory:";
        TempConnection = new TableCache(CacheProvider.ProviderName, "data source=file:" + loc);
        // Flags are applied before the connection opens.
        TempConnection.ApplySettings(BuildQueryFlags());
        TempConnection.OpenConnection();
      }
      catch (Exception e)
      {
        ret = "Temp database creation failed. Error: " + Utility.GetExceptionMessage(e);
        LogMessage(ret, 3);
        throw new Exception(ret);
      }

      LogMessage("Temp database created successfully.", 3);
      return TempConnection;
    }

    private void RegisterFunctions()
    {
      // Custom functions are allowed only when allowcustomfunctions parses to true; SCOPE_IDENTITY
      // is always added.
      FunctionRegistry = new FunctionRegistry(DortaRo.GetAsBool(GetSetting(AllowCustomFunctionsKey)));
      FunctionRegistry.AddUserFunction("SCOPE_IDENTITY", new ScopeIdentityFunction(this));
      // Aggregates are registered only when preloaddata is on.
      if (IsPreloadEnabled())
        FunctionRegistry.RegisterAggregates();
    }

    public void Disconnect()
    {
      try
      {
        // The finally block removes the connection from the pool and clears the initialized flag
        // even when the reset fails.
        ResetState();
      }
      finally
      {
        ConnectionPool.Instance().Remove(CacheProviderKey);
        initialized = false;
      }
    }

    /// <summary>
    /// Handles closing the connection and disposing its working objects.
    /// </summary>
    public void CloseConnection()
    {
      try
      {
        // The disconnect script runs first because Disconnect clears the settings and provider
        // that the script needs.
        RunDisconnectScript();
        Disconnect();
      }
      catch (Exception e)
      {
        LogMessage("Connection failed to close.", 3);
        throw e;
      }
      LogMessage("Connection closed successfully.", 3);
    }

    protected internal virtual void ResetState()
    {
      // The settings map is replaced by an empty one after resources are released, so reopening
      // needs the settings to be supplied again.
      ReleaseResources();

      if (queryProcessorCache != null)
        queryProcessorCache.CloseConnection();

      settings = new ItemMap<string, string>();
    }

    /// <summary>
    /// Cleans up the working objects.
    /// </summary>
    protected internal void ReleaseResources()
    {
      // The listener is reset before the connections are closed.
      if (listener != null)
      {
        listener.Reset();
        listener = null;
      }

      if (SchemaConnection != null)
        SchemaConnection.CloseConnection();

      // The main cache connection is released rather than closed.
      if (MainConnection != null)
        MainConnection.ReleaseConnection();

      if (TempConnection != null)
      {
        try
        {
          // A close failure is logged and rethrown.
          TempConnection.CloseConnection();
        }
        catch (Exception e)
        {
          string ret = "Temp database failed to close. Error: " + Utility.GetExceptionMessage(e);
          LogMessage(ret, 3);
          throw new Exception(ret);
        }
        LogMessage("Temp database closed successfully.", 3);
      }

      if (Provider != null)
        Provider.Dispose();
      // Provider and RequestWriter are cleared so the next query or open builds them again.
      Provider = null;
      RequestWriter = null;
    }

    public void SetListener(ResultSource source)
    {
      listener = source;
    }

    public ItemList<RSBItem> GetSavedItems(string filter)
    {
      // Saved items come back only when a filter was saved and the new filter is empty or equal
      // ignoring case: saved "a=1" serves "A=1" but not "b=2", which gets a new empty list.
      if (!Utility.IsNullOrEmpty(LastFilter))
      {
        if (!(filter != null && !filter.Equals("") && !StringHelper.EqualsIgnoreCase(filter, LastFilter)))
          return currentItems;
      }
      return new ItemList<RSBItem>();
    }

    public ItemList<RSBItem> GetCurrentItems()
    {
      return currentItems;
    }

    public void SetCurrentItems(string filter, ItemList<RSBItem> items)
    {
      LastFilter = filter;
      currentItems = items;
    }

    /// <summary>
    /// Requests the next page of a paged query.
    /// </summary>
    public ItemList<RSBItem> ExecutePagedQuery(ResultSource source)
    {
      ItemList<RSBItem> empty = new ItemList<RSBItem>();
      // A source without a page owner has nothing more to fetch.
      if (source.Owner == null)
        return empty;

      // The stored page restores the original query as PrimaryCache so ExecuteQueryInternal
      // applies the same providers and WHERE handling.
      PendingPage = source.Owner;
      PrimaryCache = PendingPage.Item;
      TextBuilder message = new TextBuilder();
      message.Append("Executed query [" + PrimaryCache.GetQuery().GetText() + "]. NextToken: [" + PendingPage.Value + "]. ");
      long start = TimeUtil2.GetUnixMilliseconds();
      ObjectList items = null;

      try
      {
        // The stored parameters already carry the paging token, so a GET in Query mode fetches the
        // next page.
        items = ExecuteQuery(PendingPage.Key, PendingPage.Source, 0, ExecuteMode.Query);
        if (items.GetCount() > 0)
        {
          RSBItem last = (RSBItem)items.GetItem(items.GetCount() - 1);
          // RememberPage records the next token, or clears the pending page when the token is
          // missing or repeats.
          RememberPage(last, PendingPage.Source, PendingPage.Key, PendingPage.Item);
        }
        else
        {
          ClearLastPage();
        }
        // The owner becomes null once paging ends, so the next call returns an empty list.
        source.Owner = PendingPage;
      }
      catch (Exception e)
      {
        message.Append("Error: " + Utility.GetExceptionMessage(e));
        LogMessage(message.GetText(), 1);
        throw e;
      }

      long end = TimeUtil2.GetUnixMilliseconds();
      message.Append("Success: (" + (end - start) + " ms)");
      LogMessage(message.GetText(), 1);
      return ItemFactory.ToItemList(items);
    }

    internal ResultSource GetCache(CacheDefinition query, ItemList<NamedValue> values)
    {
      // Delegates to the builder created in Initialize.
      return metadataBuilder.ExecuteMetadataQuery(query, values);
    }

    /// <summary>
    /// Prepares the design-time metadata database, renewing it when it has not been used for 30 minutes.
    /// </summary>
    internal void EnsureMetadataDatabase()
    {
      // The folder is named after the product attribute, or the assembly name when that attribute
      // is missing.
      Assembly assembly = Assembly.GetExecutingAssembly();
      object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
      string product = null;

      if (attributes.Length > 0)
      {
        AssemblyProductAttribute attribute = attributes[0] as AssemblyProductAttribute;
        if (attribute != null)
          product = attribute.Product;
      }

      if (product == null)
        product = assembly.GetName().Name;

      // The metadata database lives in a product folder under the user's application data, which
      // is created if needed.
      string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelmeTro\\" + product);
      DirectoryInfo dir = new DirectoryInfo(folder);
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

      string file = Path.Combine(folder, "cache.db");
      FileInfo info = new FileInfo(file);
      // A file last accessed more than 30 minutes ago is deleted after its connection is closed:
      // one last read 45 minutes earlier is renewed, one read 10 minutes earlier is kept.
      if (info.Exists && DateTime.Now.Subtract(info.LastAccessTime).TotalMinutes > 30d)
      {
        if (MetadataConnection != null)
        {
          MetadataConnection.CloseConnection();
          MetadataConnection = null;
        }

        try
        {
          info.Delete();
        }
        catch (Exception e)
        {
          throw new Exception("Unable to create the metadata which makes the design-time experience better. Detail: " + e.Message);
        }
      }

      // The connection is reopened only when it is missing, for example after the renewal above.
      if (MetadataConnection == null)
        MetadataConnection = new TableCache(DatabaseProvider.CacheProvider.GetProviderName(), "data source=file:" + file);

      info = new FileInfo(file);
      // The access time is refreshed so the 30-minute window starts again.
      if (info.Exists)
        info.LastAccessTime = DateTime.Now;
    }

    /// <summary>
    /// Stores the tables, views and procedures in the metadata database.
    /// </summary>
    internal void SyncMetadata()
    {
      // Metadata is only written into an empty database; once user tables exist, nothing is synced
      // again.
      if (MetadataConnection == null || MetadataConnection.HasUserTables())
        return;

      MetadataConnection.CreateSystemTables();

      ItemList<string> tableNames = new ItemList<string>();
      // Tables are registered with their columns first, then views (flagged true), then procedures
      // with their parameters.
      ItemList<RSBItem> tables = GetTablesOnly((string)null);
      for (int i = 0; i < tables.GetCount(); i++)
        tableNames.Add(MetadataHelper.GetTableName(tables.GetAt(i)));

      for (int i = 0; i < tableNames.GetCount(); i++)
      {
        string name = tableNames.GetAt(i);
        ItemList<RSBItem> columns = GetTableMetadata(name);
        MetadataConnection.RegisterTable(name, false, columns);
      }

      ItemList<string> viewNames = new ItemList<string>();
      ItemList<RSBItem> views = GetViews((string)null);
      for (int i = 0; i < views.GetCount(); i++)
        viewNames.Add(MetadataHelper.GetTableName(views.GetAt(i)));

      for (int i = 0; i < viewNames.GetCount(); i++)
      {
        string name = viewNames.GetAt(i);
        ItemList<RSBItem> columns = GetTableMetadata(name);
        MetadataConnection.RegisterTable(name, true, columns);
      }

      ItemList<RSBItem> procedures = GetTables();
      for (int i = 0; i < procedures.GetCount(); i++)
      {
        string name = procedures.GetAt(i).GetAttr(MetadataHelper.ItemTableNameKey);
        ItemList<RSBItem> parameters = GetProcedureParameters(name);
        MetadataConnection.RegisterProcedure(name, parameters);
      }
    }

    public bool IsMetadataSynced()
    {
      return metadataSynced;
    }

    public ItemList<RSBItem> GetTableNames(string filter)
    {
      ItemList<RSBItem> result = new ItemList<RSBItem>();
      // The filter must equal a procedure name exactly, ignoring case; an empty filter returns all
      // of them.
      ItemList<RSBItem> procedures = GetTableList(TableKind.Procedure);

      for (int i = 0; i < procedures.GetCount(); i++)
      {
        string name = procedures.GetAt(i).GetAttr(MetadataHelper.ItemTableNameKey);
        if (Utility.IsNullOrEmpty(filter) || StringHelper.EqualsIgnoreCase(filter, name))
        {
          RSBItem item = MetadataHelper.BuildProcedureItem(name);
          result.Add(item);
        }
      }

      return result;
    }

    public ItemList<RSBItem> GetProcedureParameters(string procedure)
    {
      ItemList<RSBItem> result = new ItemList<RSBItem>();
      ItemList<RSBItem> items = null;
      items = GetTableItems(procedure);
      int ordinal = 0;

      for (int i = 0; i < items.GetCount(); i++)
      {
        RSBItem item = items.GetAt(i);
        // Only input items become parameters, and wildcard names are skipped.
        string type = item.GetAttr("info:type").ToUpper();
        if (!type.Equals("INPUT"))
          continue;

        string name = item.GetAttr("info:name");
        if (name != null && name.Contains("*"))
          continue;

        // Items without info:name fall back to the parameter name attribute.
        if (name == null)
          name = item.GetAttr(MetadataHelper.ParameterNameKey);

        string dataType = item.GetAttr("xs:type");
        if (name != null)
        {
          RSBItem parameter = ItemFactory.CreateEmptyItem();
          // Procedure "Send" with input "To" gives id "[Send][@To]" and name "@To"; a missing type
          // becomes "string", and ordinals count only emitted parameters.
          parameter.SetAttr(MetadataHelper.ParameterIdKey, "[" + procedure + "][@" + name + "]");
          parameter.SetAttr(MetadataHelper.ParameterProcedureNameKey, procedure);
          parameter.SetAttr(MetadataHelper.ParameterNameKey, "@" + name);
          parameter.SetAttr(MetadataHelper.ParameterDataTypeKey, dataType == null || dataType.Equals("") ? "string" : dataType);
          parameter.SetAttr(MetadataHelper.SystemDataTypeAttr, dataType == null || dataType.Equals("") ? "string" : dataType);
          parameter.SetAttr(MetadataHelper.ParameterDescriptionKey, item.GetAttr("info:description"));
          parameter.SetAttr(MetadataHelper.ParameterDirectionKey, MetadataHelper.InDirection);
          parameter.SetAttr(MetadataHelper.ParameterOrdinalKey, string.Concat(ordinal++));
          parameter.SetAttr(MetadataHelper.ParameterScaleKey, string.Concat(MetadataHelper.GetPrecisionDigits(parameter)));
          result.Add(parameter);
        }
      }

      return result;
    }

    public ItemList<RSBItem> GetTableItems(string name)
    {
      // Known procedure names resolve to their .rsb script; any other name is treated as a path
      // and queried directly.
      ItemList<RSBItem> procedures = GetTableList(TableKind.Procedure);
      ItemList<string> names = new ItemList<string>();
      for (int i = 0; i < procedures.GetCount(); i++)
        names.Add(procedures.GetAt(i).GetAttr(MetadataHelper.ItemTableNameKey).ToUpper());

      if (names.Contains(name.ToUpper()))
        return QueryTableSchema(name, false);

      return QueryTableSchemaOnly(name);
    }

    public bool IsPassthroughEnabled()
    {
      return ParseBool(GetSetting("QueryPassthrough"));
    }

    public bool IsQueryNormalized()
    {
      string value = GetSetting("NormalizeQuery");
      // Normalisation is on unless the setting parses to false.
      if (value != null && value.Length > 0)
        return ParseBool(value);
      return true;
    }

    public CultureInfo GetCulture()
    {
      string culture = GetSetting(CultureKey);
      CultureInfo ret = CultureInfo.InvariantCulture;
      // An empty value or "invariant" keeps the invariant culture; any other name goes to
      // CultureInfo.GetCultureInfo, which throws CultureNotFoundException for unknown names.
      if (!(string.IsNullOrEmpty(culture) || culture.ToLowerInvariant().Equals("invariant")))
        ret = CultureInfo.GetCultureInfo(culture);
      return ret;
    }

    public bool IsAutoCacheEnabled()
    {
      return ParseBool(GetSetting("AutoCache"));
    }

    public bool IsPreloadEnabled()
    {
      return ParseBool(GetSetting(PreloadDataKey));
    }

    public string GetPreloadLocation()
    {
      return GetSetting(PreloadLocationKey);
    }

    public bool IsInitialized()
    {
      return initialized;
    }

    public void LogMessage(string message, int level)
    {
      try
      {
        // Log settings are read on every call, and any logging error is swallowed so logging never
        // breaks the caller.
        TraceLogger.Log(CacheProviderKey, message, level, GetLogFile(), GetBaseDirectory(), GetVerbosity());
      }
      catch (Exception)
      {
      }
    }

    internal TableCache CreateCacheProvider()
    {
      // Combines the provider, the connection string and the database type, then applies the same
      // flags used by the temp database.
      TableCache cache = new TableCache(GetCacheProvider(), GetCacheConnectionString(), GetCacheDbType());
      QueryFlags flags = BuildQueryFlags();
      cache.ApplySettings(flags);
      cache.LogSink = this;
      return cache;
    }
  }
}
