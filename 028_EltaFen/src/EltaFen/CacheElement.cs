/*
 * Caches the output of a parent script element either in a file or under a key in the ASP.NET
 * cache, and replays it on later requests while it is fresh. A constructor reads and validates the
 * element's attributes, or takes the values ready-made. ResolveCache then evaluates the file or
 * key expressions and decides whether the stored copy is current. If it is, the copy goes to the
 * client; if not, new output is captured. Capture happens either through a tee stream kept in
 * state.Provider and closed by HandleCompletion, or through StoreInCache, which writes an item
 * list afterwards. state.IsValid records that cached content was delivered and gates StoreInCache.
 */
using System;
using System.Web;
using System.Web.Caching;
using MelmeTro;

namespace EltaFen {
  internal sealed class CacheElement : ExecutableNode {

    /// <summary>
    /// Format codes kept in state.Flags: 0 reads and writes the cache file as a feed, 1 goes
    /// through ResponseCacheWriter with the table name.
    /// </summary>
    private const int FormatRss = 0;
    
    private const int FormatSqlite = 1;
    /// <summary>
    /// Minutes before a file or keyed entry expires; -1 means unset, which the attribute
    /// constructor accepts for a file cache only when a dependency is given.
    /// </summary>
    internal long durationMinutes;
    Formatter fileFormatter;
    Formatter dependencyFormatter;
    Formatter updateFormatter;
    string cacheFile;
    string tableName;
    string cacheKey;
    /// <summary>
    /// True while the cache holds a list of feed items; ResolveCache clears it for .rst and .aspx
    /// pages that have a scope stream, and raw output bytes are cached instead.
    /// </summary>
    public bool canPersist;
    string pageUrl;
    /// <summary>
    /// Shared per-element state: Provider holds the tee stream, SubjectName the priority text,
    /// Handle the key expression, IsValid whether cached content was delivered, Flags the format,
    /// Store the configuration node.
    /// </summary>
    CertificateKeyHelper.CertificateContext state;

    public CacheElement(ConfigNode e) {
      state = new CertificateKeyHelper.CertificateContext();
      state.Provider = null;
      // 'default' is the priority when none is given; ToCachePriority maps it to Normal.
      state.SubjectName = "default";
      durationMinutes = -1;
      fileFormatter = null;
      dependencyFormatter = null;
      state.Handle = null;
      updateFormatter = null;
      cacheFile = null;
      tableName = null;
      cacheKey = null;
      canPersist = true;
      state.IsValid = false;
      state.Flags = 0;
      
      pageUrl = null;
      state.Store = e;
      pageUrl = state.Store.source.FileName;
      
      ProcessorFactory.CreateProcessor(state.Store.GetParent());
      // The parent's source text must match 'script'; otherwise construction fails with the
      // parent's local name in the message.
      if (!Extension.Bool(state.Store.GetParent().GetSourceText(), "script")) {
        throw new LocatedRsbException("rsb:cache", "Only results of a script can be cached, rsb:cache cannot be a child of " + state.Store.GetParent().GetLocalName() + ".", state.Store);
      }
      
      
      // Process attributes
      ListCursor cursor = (ListCursor) state.Store.bindings.Iterator();
      // Every binding must be a known attribute; an unknown name aborts construction rather than
      // being ignored.
      while (cursor.HasNext()) {
        Cookie attribute = (Cookie) cursor.Next();
        string name = attribute.GetName();
        string value = attribute.GetValue();
        if (Extension.Bool(name, "duration")) {
          try {
            // A non-integer value such as '10m' makes Convert.ToInt32 throw, which is rethrown as
            // a located error quoting the value.
            durationMinutes = Convert.ToInt32(value);
          } catch (Exception) {
            
            throw new LocatedRsbException("rsb:cache", "Duration is " +
                                          "specifed as number of minutes a feed may be cached " +
                                          "before it is refreshed, '" + value + "' does not represent " +
                                          "minutes.", state.Store);
          }
        } else if (Extension.Bool(name, "file")) {
          fileFormatter = new Formatter(value, state.Store);
        } else if (Extension.Bool(name, "key")) {
          state.Handle = new Formatter(value, state.Store);
        } else if (Extension.Bool(name, "update")) {
          updateFormatter = new Formatter(value, state.Store);
        } else if (Extension.Bool(name, "priority")) {
          // Lower-cased before checking, so 'BelowNormal' is stored as 'belownormal', the form
          // ToCachePriority tests for.
          value = value.ToLower();
          if (!(Extension.Bool(value, "low") || 
                Extension.Bool(value, "belownormal") || 
                Extension.Bool(value, "normal") || 
                Extension.Bool(value, "abovenormal") || 
                Extension.Bool(value, "high") ||
                Extension.Bool(value, "notremovable"))) {
            throw new LocatedRsbException("rsb:cache",
                                          "Cache priority must be one of the following: Low, BelowNormal, Normal, AboveNormal, High, NotRemovable.", state.Store);
          }
          state.SubjectName = value;
        } else if (Extension.Bool(name, "dependency")) {
          dependencyFormatter = new Formatter(value, state.Store);
        } else if (Extension.Bool(name, "format")) {
          value = value.ToLower();
          if (Extension.Bool(value, "rss")) {
            state.Flags = 0;
          }
          else if (Extension.Bool(value, "sqlite")) {
            state.Flags = 1;
          }
          else {
            throw new LocatedRsbException("rsb:cache", "Format must be one of the following: Rss, Sqlite.", state.Store);
          }
        } else if (Extension.Bool(name, "table")) {
          tableName = value;
        } else {
          throw new LocatedRsbException("rsb:cache",
                                        "Unknown attribute " + name + ".", state.Store);
        }
      }
      
      // With neither a duration nor a dependency, the file check in ResolveCache would use a limit
      // of lastModified minus 60000 and always see the file as stale. A keyed cache with neither
      // is accepted and gets no absolute expiration.
      if (durationMinutes == -1 && dependencyFormatter == null && fileFormatter != null) {
        throw new LocatedRsbException("rsb:cache", "The 'duration' (in minutes) or dependency " +
                                      "must be specified to use the file cache.", state.Store);
      }
      // At least one target is required; when both are set, ResolveCache uses the key and ignores
      // the file.
      if (fileFormatter == null && state.Handle == null) {
        throw new LocatedRsbException("rsb:cache", "Either a file or a key must be specified to cache contents.", state.Store);        
      }
    }
    
    /// <summary>
    /// Saves items gathered by the script. It runs only when nothing was served from cache and
    /// ResolveCache has set a file path or key, so it must follow ResolveCache. Any failure is
    /// swallowed, leaving the request unaffected.
    /// </summary>
    public void StoreInCache(BusContext e, ObjectList items) {
      if (!state.IsValid && (cacheFile != null || cacheKey != null)) {
        
        try {
          if (cacheFile != null) {
            
            // Format 1 saves through ResponseCacheWriter into the named table; otherwise the items
            // are written as a feed file.
            if (state.Flags == 1) {
              ResponseCacheWriter.SaveCacheFile(e, items, cacheFile, tableName);
            }
            else {
              FeedCache.WriteCacheFile(e, items, cacheFile);
            }
                    
          }
          else {

            // Do we use file time or duration in minutes
            CacheDependency dependency = null;
            if (dependencyFormatter != null) {
              string dependencyList = dependencyFormatter.EvaluateRuntime(e);
              dependency = (CacheDependency) CacheWriteStream.CreateDependency(dependencyList, e);
            }
            // A positive duration gives an absolute expiry, e.g. 15 minutes from now, at this
            // Insert overload's default priority. Zero or -1 stores the entry with no expiry at
            // the configured priority, removed only by the dependency or by cache eviction.
            if (durationMinutes > 0) {
              HttpContext.Current.Cache.
                Insert(cacheKey,
                       items,
                       dependency,
                       DateTime.Now.AddMinutes((int)durationMinutes),
                       Cache.NoSlidingExpiration);
              
            }
            else {
              HttpContext.Current.Cache.
                Insert(cacheKey,
                       items,
                       dependency,
                       Cache.NoAbsoluteExpiration,
                       Cache.NoSlidingExpiration,
                       ToCachePriority(state.SubjectName),
                       null);              
            }
                    
          }
        } catch (Exception) {}
      }
    }

    /// <summary>
    /// Key path of ResolveCache. On a hit it replays the cached value and sets IsValid, and on a
    /// miss for byte output it installs a tee stream that fills the entry. On a miss for item
    /// output it does nothing, leaving StoreInCache to insert the list later.
    /// </summary>
    private void ResolveKeyedCache(BusContext e) 
    {
        // Outside an HTTP request there is no cache, so the element neither replays nor captures.
        if(HttpContext.Current == null)
        {
            return;
        }

        object cached = HttpContext.Current.Cache[cacheKey];
        if (cached != null) 
        {
            if (canPersist) 
            {
                try 
                {
                    ObjectList items = (ObjectList)cached;
                    if (items.Size() > 0) 
                    {
                        FeedData first = (FeedData)items.Get(0);
                        // The first item fills the output object, and each later item is copied
                        // into a cleared scope and passed to the responder. A list of 3 items
                        // therefore yields one output fill and 2 notifications.
                        e.PopOutput().CopyFrom(first, false);
                        for (int index = 1; index < items.Size(); index ++) 
                        {
                            e.PopScope().RemoveAttributes("*");
                            e.PopScope().CopyFrom((FeedData)items.Get(index), false);
                            e.NotifyResponder(e.PopScope());
                        
                        }
                        // IsValid is set only for a non-empty list, so an empty cached list acts
                        // like a miss for IsCompleted and StoreInCache.
                        state.IsValid = true;

                    }
                }
                catch (Exception) {}
            }
            else 
            {
                try 
                {
                    // Byte output was cached as one array and is written back to the scope stream
                    // whole; a value of another type falls into the catch and counts as a miss.
                    byte[] data = (byte[])cached;
                    e.GetScopeValue().Write(data);
                    state.IsValid = true;
                } 
                catch (Exception) {}
            }
        }
        else 
        {
            if (!canPersist) 
            {
                try 
                {
                    string dependency = null;
                    if (dependencyFormatter != null) 
                    {
                        dependency = dependencyFormatter.EvaluateRuntime(e);
                    }
                    // The stream carries the key, duration, priority text and evaluated
                    // dependency, so the entry can be inserted once writing finishes.
                    CacheWriteStream cacheStream = new CacheWriteStream(cacheKey,
                                                (int) durationMinutes,
                                                 state.SubjectName,
                                                 dependency
                                                );

                    // The tee keeps writing to the original scope stream while copying into the
                    // cache stream; it is kept in state.Provider so HandleCompletion can close it.
                    CacheTeeStream teeStream = new CacheTeeStream(e.GetScopeValue(), cacheStream, e);
                    state.Provider = teeStream;
                    e.SetScopeValue(teeStream);
                } catch (Exception ex) {
                    e.Session.LogError("Could not open the cache file " + cacheFile + ".", ex);
                }
            }
        }
    }
    
    /// <summary>
    /// Must run before the script produces output. It chooses byte or item caching, then follows
    /// the key path or the file path. The file path compares timestamps and either serves fresh
    /// content through ShouldSendContent and a ToClient method, or sets up capture of a fresh file.
    /// </summary>
    public void ResolveCache(BusContext e) {
      // Pages ending in .rst or .aspx that already have a scope stream write raw bytes, so caching
      // switches to byte capture.
      if (pageUrl != null && (pageUrl.EndsWith(".rst") || 
                        pageUrl.EndsWith(".aspx")) && (e.GetScopeValue() != null)) 
      {
        canPersist = false;
      }
  
      if (state.Handle != null) {
        // The evaluated key is prefixed with ValueConverter.GetKeyPrefix() and an underscore, so a
        // key 'news' becomes prefix + '_news'.
        cacheKey = ValueConverter.GetKeyPrefix() + "_" + state.Handle.EvaluateRuntime(e);
        ResolveKeyedCache(e);
        return;
      }

      bool forceUpdate = false;
      if (updateFormatter != null)
        {
          string update = updateFormatter.EvaluateRuntime(e);
          // An update expression evaluating to 'true' forces a refresh: the file time is never
          // read, exists stays false and the stale branch runs.
          if (ByteConverter.EqualsIgnoreCase(update, "true"))
            {
              forceUpdate = true;
            }
        }
      
      string fileName = fileFormatter.EvaluateRuntime(e);
      cacheFile = ValueConverter.ResolvePath(e, fileName);
      RSBFileService fileService = (RSBFileService) e.CreateServiceByName("file.service");
      
      long reference = 0;
      long limit = 0;
      bool exists = false;
      long lastModified = 0;
      long dependencyTime = 0;
      if (!forceUpdate)
        {
          try
            {
              // A missing or unreadable file throws here and is treated as not existing.
              lastModified = fileService.GetLastModified(cacheFile);
              exists = true;
            }
          catch (Exception) {}
        }

      // With a dependency, the file is fresh when every dependency was modified before the cache
      // file: reference is the newest dependency time and limit is the file time.
      if (exists && dependencyFormatter != null) {
        string dependencies = dependencyFormatter.EvaluateRuntime(e);
        // An empty dependency list is rejected only when the cache file exists, since it is
        // evaluated only then.
        if (!Extension.Bool(dependencies, "")) {
          dependencyTime = GetDependencyModified(dependencies, fileService);
        }
        else {
          throw new MelmeTro.RSBException("rsb:cache",
                                        "The dependency list should not be empty.");
        }
        reference = dependencyTime;
        limit = lastModified;
      }
      else {
        // Without a dependency, freshness is by age: a file written at time T with a 10-minute
        // duration stays fresh while the current time is below T + 600000.
        reference = ArrayCopier.CurrentTimeMillis();
        limit = lastModified + (durationMinutes * 60 * 1000);
      }

      // The cache must also be newer than the page source, so editing the page invalidates its
      // cached output.
      EntryInfo page = new EntryInfo(pageUrl);
      if (exists && reference < limit && page.LastModified() < lastModified) {

        // Adds Last-Modified and Etag headers and may answer 304; in that case nothing is sent,
        // but IsValid still marks the request as served.
        bool send = ShouldSendContent(e, fileName, lastModified);

        if (send) 
        {
          // Item caching reads the file according to its format; byte caching copies it unchanged
          // to the scope stream.
          if (canPersist) {
            if (state.Flags == 1) {
              ToClientSqlite(e);
            }
            else {
              ToClientFeed(e, fileService);
            }
          }
          else {
            ToClientRss(e, fileService);
          }
        }
        else 
        {
            state.IsValid = true;

        }
      }
      else 
      {
        // Stale or missing file: byte output is captured through a tee into the cache file, while
        // item output is left for StoreInCache.
        if (!canPersist) {
          try 
          {
            CacheWriteStream cacheStream = new CacheWriteStream(cacheFile, e);
            CacheTeeStream teeStream = new CacheTeeStream(e.GetScopeValue(), cacheStream, e);
            state.Provider = teeStream;
            e.SetScopeValue(teeStream);
          } catch (Exception ex) {
            e.Session.LogError("Could not open the cache file " + cacheFile + ".", ex);
          }
        }
      }
      
     }

    /// <summary>
    /// Returns the larger of latest and the newest modification time under path. A file contributes
    /// its own time, and a directory only its direct entries, since entries are checked with
    /// recurse false. Other entry types leave latest unchanged.
    /// </summary>
    private long GetLatestModified(string path, IFileService service, long latest, bool recurse)
    {
      long result = latest;
      string type = (string) service.GetEntryType(path, "");
      if (Extension.Bool(type, "file"))
      {
        long modified = service.GetLastModified(path);
        if (modified > result)
        {
          result = modified;
        }
      }
      else if (Extension.Bool(type, "dir") && recurse)
      {
        RequestInfo[] entries = (RequestInfo[]) service.List(path, "*", "");
        if (entries != null)
        {
          for (int index = 0; index < entries.Length; index ++)
          {
            long modified = GetLatestModified(entries[index].Name, service, result, false);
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
    /// Splits the comma-separated list and returns the newest modification time among its entries,
    /// 0 for none. IFileService implementations can resolve directories; other services are asked
    /// for a single time. Any failure names the dependency in the thrown error.
    /// </summary>
    private long GetDependencyModified(string dependencyList, RSBFileService service)
    {
      long latest = 0;
      ObjectList dependencies = (ObjectList) ValueConverter.Split(dependencyList, ",");
      for (int index = 0; index < dependencies.Size(); index ++)
      {
        string dependency = (string) dependencies.Get(index);
        try
        {
          long modified = 0;
          if (service is IFileService)
          {
            modified = GetLatestModified(dependency, (IFileService) service, latest, true);
          }
          else
          {
            modified = service.GetLastModified(dependency);
          }
          if (modified > latest)
          {
            latest = modified;
          }
        }
        catch (Exception ex)
        {
          throw new MelmeTro.RSBException("rsb:cache", "Could not check the last modified time for the dependency: " + dependency + ". The error was " + ArchiveException.GetMessage(ex));
        }
      }
      return latest;
    }

    /// <summary>
    /// Loads the SQLite-format cache file through ResponseCacheWriter; a failure is swallowed and
    /// leaves IsValid false.
    /// </summary>
    private void ToClientSqlite(BusContext e) 
    {
      try 
      {
        ResponseCacheWriter.LoadCacheFile(e, cacheFile, tableName);
        state.IsValid = true;
      } catch (Exception) {}
    }

    /// <summary>
    /// Copies the cache file to the scope stream unchanged in 2048-byte chunks until Read returns
    /// -1; IsValid is set only after the whole file was copied.
    /// </summary>
    private void ToClientRss(BusContext e, RSBFileService fileService) 
    {
      StreamAdapter2 input = null;
      byte[] buffer = new byte[2048];
      
      try 
      {
        input = (StreamAdapter2) fileService.Open(cacheFile, "r", false);
        int count;

        while ((count = input.Read(buffer)) != -1) 
        {
          e.GetScopeValue().WriteBytes(buffer, 0, count);
        }
        state.IsValid = true;
      }
      catch (Exception) {}
      finally 
      {
        if (input != null) 
        {
          try 
          {
            input.Close();
          }
          catch (Exception) {}
        }
      }
    }

    /// <summary>
    /// Reads the whole feed-format cache file, decodes it and parses it with a FeedReader bound to
    /// the context, which replays the stored items; IsValid stays false on any error.
    /// </summary>
    private void ToClientFeed(BusContext e, RSBFileService fileService) 
    {
      StreamAdapter2 input = null;
      FeedReader reader = new FeedReader(e);
      
      try 
      {
        byte[] buffer = new byte[2048];
        input = (StreamAdapter2) fileService.Open(cacheFile, "r", false);
        int count;
        // The 2048-byte chunks are collected in order and the whole file is decoded and parsed once.
        System.IO.MemoryStream content = new System.IO.MemoryStream();
        while ((count = input.Read(buffer)) != -1) 
        {
          content.Write(buffer, 0, count);
        }
        byte[] allBytes = content.ToArray();
        reader.ParseText(CertificateCodec.DecodeDefaultRange(allBytes, 0, allBytes.Length));
        state.IsValid = true;
      }
      catch (Exception) {}
      finally 
      {
        if (input != null) 
        {
          try {
            input.Close();
          }
          catch (Exception) {}
        }
      }

    }

    /// <summary>
    /// Maps the priority text to a CacheItemPriority; 'default' and any unrecognised text give
    /// Normal.
    /// </summary>
    public static CacheItemPriority ToCachePriority(string priority) 
    {

      if (Extension.Bool(priority, "abovenormal")) 
      {
        return CacheItemPriority.AboveNormal;
      }
      else if (Extension.Bool(priority, "belownormal")) 
      {
        return CacheItemPriority.BelowNormal;
      }
      else if (Extension.Bool(priority, "default")) 
      {
        return CacheItemPriority.Normal;
      }
      else if (Extension.Bool(priority, "high")) 
      {
        return CacheItemPriority.High;
      }
      else if (Extension.Bool(priority, "low")) 
      {
        return CacheItemPriority.Low;
      }
      else if (Extension.Bool(priority, "normal")) 
      {
        return CacheItemPriority.Normal;
      }
      else if (priority.Equals("notremovable")) 
      {
        return CacheItemPriority.NotRemovable;
      }
      else 
      {
        return CacheItemPriority.Normal;
      }
    }

    /// <summary>
    /// Conditional GET handling for the file cache, returning true outside a request. Otherwise it
    /// appends Last-Modified and an ETag computed from the file name and time. It answers 304 and
    /// returns false when If-Modified-Since is not earlier than the file time or an If-None-Match
    /// value equals the ETag.
    /// </summary>
    private bool ShouldSendContent(BusContext e, string fileName, long lastModified) {
      bool send = true;
      if (HttpContext.Current == null)
      {
        return send;
      }
      string etag = ValueConverter.ComputeEtag(e, fileName, "" + lastModified);

      // lastModified becomes ticks through DosTimeConverter and is then converted to UTC for the
      // RFC 1123 ('R') header.
      DateTime modified = new DateTime(DosTimeConverter.ToTicks(lastModified));
      modified = modified.ToUniversalTime();

      HttpContext.Current.Response.AppendHeader("Last-Modified", modified.ToString("R"));
      HttpContext.Current.Response.AppendHeader("Etag", etag);
      
      // Without an If-Modified-Since header, since stays at tick 0, so the date check fails for
      // any later file time and only the ETag can give 304.
      DateTime since = new DateTime(0);
      string sinceHeader = HttpContext.Current.Request.Headers["If-Modified-Since"];
        if (sinceHeader != null) 
        {
            try 
            {
                since = DateTime.ParseExact(sinceHeader, "R", null);
            }
            catch 
            {
                // An unparseable date returns true at once, skipping the ETag check as well.
                return send;
            }
        }
        // Both times are cut to whole seconds (10,000,000 ticks each) because the 'R' format
        // carries no fractions; a file at 12:00:00.7 and a header of 12:00:00 compare equal and
        // give 304.
        long modifiedSeconds = modified.Ticks;
        modifiedSeconds /= 10000000;
        long sinceSeconds = since.Ticks;
        sinceSeconds /= 10000000;
      if (sinceSeconds >= modifiedSeconds) 
      {
        HttpContext.Current.Response.StatusCode = 304;
        HttpContext.Current.Response.StatusDescription = "Not Modified";
        send = false;
      }
      
      string[] matches = HttpContext.Current.Request.Headers.GetValues("If-None-Match");
      if (matches != null) 
      {
        foreach (string match in matches) 
        {
          // Any equal value yields 304, even when the date check decided to send.
          if (etag == match) 
          {
            HttpContext.Current.Response.StatusCode = 304;
            HttpContext.Current.Response.StatusDescription = "Not Modified";
            send = false;
          }
        }
      }
      return send;
    }
    /// <summary>
    /// Reports state.IsValid, which is set by the replay paths and by a 304 decision.
    /// </summary>
    public bool IsCompleted() 
    {
      return state.IsValid;
    }

    /// <summary>
    /// Closes the tee stream's cache only when the run ended without error, so output from a failed
    /// run is not closed into the cache; closing failures are logged, not thrown.
    /// </summary>
    public void HandleCompletion(BusContext e, Exception error) 
    {
      try {
        if (state.Provider != null && error == null) 
        {
          state.Provider.CloseCache();
        }
      } catch (Exception ex) {
        e.Session.LogError("Could not write to the cache.", ex);
      }
    }

    /// <summary>
    /// Builds the element from already-known values with no configuration node. Expressions get
    /// null locations, the priority is taken as given, and none of the attribute validations run.
    /// </summary>
    public CacheElement(int duration,
              string file,
              string key,
              string priority,
              string dependency, 
              int format,
              string table,
              string update,
              string page) {
      state = new CertificateKeyHelper.CertificateContext();
      state.Provider = null;
      state.SubjectName = "default";
      durationMinutes = -1;
      fileFormatter = null;
      dependencyFormatter = null;
      state.Handle = null;
      updateFormatter = null;
      cacheFile = null;
      tableName = null;
      cacheKey = null;
      canPersist = true;
      state.IsValid = false;
      state.Flags = 0;
      pageUrl = null;
      this.durationMinutes = duration;
      if (file != null) {
        this.fileFormatter = new Formatter(file, null);
      }
      if (key != null) {
        state.Handle = new Formatter(key, null);
      }
      state.SubjectName = priority;
      if (dependency != null) {
        dependencyFormatter = new Formatter(dependency, null);
      }
      state.Flags = format;
      tableName = table;
      pageUrl = page;
      if (update != null) {
        updateFormatter = new Formatter(update, null);
      }
    }
    
    /// <summary>
    /// Returns a string containing the CSharp code for the current element
    /// </summary>
    public string GetCacheKey(CodeWriter e) { 
      // A location comment is written only for elements built from a configuration node.
      if (state.Store != null) {
        e.WriteLocationComment(state.Store).NewLine();
      }
      
      // The arguments follow the nine-parameter constructor's order, with the page passed as the
      // expression text getFileBeingParsed().
      string code = e.WriteDeclaration("RSBCacheKeyWord", new object[] { durationMinutes,
                          fileFormatter, state.Handle, state.SubjectName, dependencyFormatter, 
                          state.Flags, tableName, updateFormatter, 
                          "getFileBeingParsed()" });

                   e.EndStatement();
      
      object result = (string) code;
      
      return (string) result;
    }

    public void ThrowOnCompile(CodeWriter e) {
      throw new MelmeTro.RSBException("rsb:compile", "RSBCacheKeyWord only should be compiled via RSBRootKeyWord.");
    }

    public string GetPageUrl() {
      return (string)this.pageUrl;
    }
    public void SetPageUrl(string e) {
      this.pageUrl = (string)e;
    }
  }
}
