/*
 * Holds the shared state of one run: a name-keyed table of FeedData items, four stacks (item,
 * scope, output and responder), request Options and a table of named objects. The constructor
 * seeds the reserved underscore items and, when a Session is present, the web providers, then
 * builds the script loader last. Invoke pushes each feed it is given before running a loader and
 * pops the same ones in a finally block, so the stacks stay balanced even when the loader throws.
 * CreateChild builds a nested context that shares the connector and Bindings and takes over this
 * context's current output entry. ApplyFormatOptions turns "@"-prefixed input attributes into
 * settings on Options.
 */
namespace EltaFen
{
  internal sealed class BusContext
  {
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct BufferState
    {
      internal byte[] Data;
      internal bool IsFinal;
    }
    public const string FeedsItemName = "_feeds";
    public const string HttpHeadersItemName = "_httpheaders";
    public const string InputItemName = "_input";
    public const string MetaItemName = "_meta";
    public const string OutputItemName = "_output";
    /// <summary>
    /// EnsureItem refuses to create names that start with this character, and RemoveUserItem
    /// refuses to remove them. Both test whether the character read at index 0 equals 95, which is
    /// '_'.
    /// </summary>
    public const string ReservedPrefix = "_";
    public const string ProfileItemName = "_profile";
    public const string ConnectionItemName = "_connection";
    public const string QueryItemName = "_query";
    public const string UpdateItemName = "_update";
    public const string WhereItemName = "_where";
    /// <summary>
    /// The key for Bindings entries is ValueConverter.bV applied to the ConnectionOptions password,
    /// as used by SetBinding and RemoveBinding.
    /// </summary>
    internal ArgumentTable Registry;
    internal my Listener;
    internal string LineBreak;
    public RequestContext Options;
    internal ArgumentTable Bindings;
    internal ArgumentTable Items;
    internal int Level;
    internal ITypeSource Host;
    internal bool IsActive;
    /// <summary>
    /// The constructor places "_output" on this stack. ReplaceItem also rewrites matching entries
    /// here.
    /// </summary>
    private ValueStack scopeStack;
    internal bool IsBusy;
    public StreamAdapter2 Source;
    internal FormatterLoader Formatters;
    public Logger Session;
    internal string Label;
    /// <summary>
    /// The constructor pushes a null entry at the bottom, so the stack has an entry even when no
    /// Session is present. With a Session, the Session's "~" value sits above that null entry.
    /// </summary>
    internal ValueStack PathStack;
    internal StreamAdapter2 Scope;
    internal EventDispatcher Executor;
    internal ArgumentTable Extras;
    private SolviTiaor connector;
    private ArgumentTable objects;
    private ValueStack itemStack;
    private ValueStack outputStack;
    private ValueStack responderStack;
    /// <summary>
    /// The order of steps matters. Items and the stacks must exist before GetOrAddItem and the Push
    /// calls run, and InitializeLoader needs Host and connector, so it comes last.
    /// </summary>
    public BusContext(SolviTiaor j, FeedBase u, StreamAdapter2 y, StreamAdapter2 z)
    {
      this.Registry = new ArgumentTable();
      this.Listener = (my) null;
      this.LineBreak = "\n";
      this.Options = new RequestContext();
      this.Bindings = new ArgumentTable();
      this.Level = 0;
      this.IsActive = false;
      this.IsBusy = false;
      this.Source = (StreamAdapter2) null;
      this.Session = (Logger) null;
      this.Label = "";
      this.Scope = (StreamAdapter2) null;
      this.Executor = (EventDispatcher) null;
      this.Extras = new ArgumentTable();
      this.objects = new ArgumentTable();
      this.connector = j;
      this.Session = j.GetSessionInfo();
      this.Host = j.GetRequestHandler();
      this.Executor = j.GetSessionHandler();
      this.Formatters = new FormatterLoader();
      this.SetScopeValue(z);
      this.Source = y;
      this.Items = new ArgumentTable();
      this.itemStack = new ValueStack();
      this.scopeStack = new ValueStack();
      this.outputStack = new ValueStack();
      this.responderStack = new ValueStack();
      this.PathStack = new ValueStack();
      this.PathStack.W((object) null);
      FeedData input = this.GetOrAddItem("_input");
      this.GetItems().p("_input", input);
      FeedData meta = this.GetOrAddItem("_meta");
      FeedData output = this.GetOrAddItem("_output");
      // Links "_output" to "_input" through qg before "_output" is put into the table under its
      // name.
      output.qg(input);
      this.GetItems().p("_output", output);
      // Starting layout: "_output" is on both the item and scope stacks, "_meta" is on the output
      // stack, and u is the bottom responder.
      this.PushItem(output);
      this.PushScope(output);
      this.PushOutput(meta);
      this.responderStack.W((object) u);
      // "_" is the reserved prefix itself. GetOrAddItem could still fetch this entry, because it
      // does no prefix check.
      ForwardingWriter writer = new ForwardingWriter(this);
      this.GetItems().p("_", (FeedData) writer);
      object host = SessionHost.W();
      // The providers added in this block exist only when a Session is found. In that case,
      // LineBreak switches from "\n" to "<br/>".
      if ((Session) host != null)
      {
        this.LineBreak = "<br/>";
        HttpHeadersProvider headers = new HttpHeadersProvider(this);
        this.GetItems().p("_httpheaders", headers);
        RequestProvider request = new RequestProvider();
        this.GetItems().p("_request", request);
        ResponseProvider response = new ResponseProvider(this);
        this.GetItems().p("_response", response);
        CookiesProvider cookies = new CookiesProvider(this);
        this.GetItems().p("_cookies", cookies);
        // "_session" is added only when the Session's qN() is non-null.
        if ((host as Session).qN() != null)
        {
          SessionProvider session = new SessionProvider();
          this.GetItems().p("_session", session);
        }
        this.PathStack.W((object) (host as Session).qV("~"));
      }
      LogMessageHandler log = new LogMessageHandler(this);
      this.GetItems().p(LogMessageHandler.LogKey, log);
      AboutProvider about = new AboutProvider(this);
      this.GetItems().p("_about", about);
      ContextSettingHandler context = new ContextSettingHandler(this);
      this.GetItems().p("_context", context);
      ProfileProvider profile = new ProfileProvider(this);
      this.GetItems().p(ProfileProvider.ProfileKey, profile);
      ScriptAttributeHandler rsb = new ScriptAttributeHandler(this);
      this.GetItems().p("_rsb", rsb);
      this.GetItems().p("_settings", new SettingsProvider(this));
      this.InitializeLoader();
    }

    public void SetBinding(ConnectionOptions j)
    {
      // A second binding whose password converts to the same key goes to the same key in Bindings.
      this.Bindings.p(ValueConverter.bV(j.Password), (object) j);
    }

    public void RemoveBinding(ConnectionOptions j)
    {
      // The presence check comes first, so removing a binding that was never set is a no-op.
      if (this.Bindings.X(ValueConverter.bV(j.Password)) == null)
        return;
      this.Bindings.J(ValueConverter.bV(j.Password));
    }

    public OperationInfo ResolveHandler(string j)
    {
      // Resolves the name against the string taken from PathStack by m(). The result is cast to
      // LoaderBase and then to OperationInfo.
      return (ValueConverter.H(this, (string) this.PathStack.m(), j) as LoaderBase).qr(this) as OperationInfo;
    }

    public void InvokeNamed(string j, FeedData u, FeedBase y, FeedData z, FeedData ab)
    {
      this.Invoke(ValueConverter.H(this, (string) this.PathStack.m(), j) as LoaderBase, u, y, z, ab, j);
    }

    public void InvokeOperation(MelmeTro.RSBOperation j, FeedData u, FeedBase y, FeedData z, FeedData ab)
    {
      // Uses the name that ValueConverter.p derives from the operation. Invoke uses it as the
      // Title fallback.
      this.Invoke((LoaderBase) new OperationCall(j), u, y, z, ab, ValueConverter.p(j));
    }

    /// <summary>
    /// Null arguments are skipped both when pushing and when popping, so only the stacks that
    /// received an entry lose one. Example: with u and y given and z and ab null, only the item and
    /// responder stacks change. The TryPop calls turn any failure into null, so the cleanup itself
    /// does not throw.
    /// </summary>
    private void Invoke(LoaderBase j, FeedData u, FeedBase y, FeedData z, FeedData ab, string ad)
    {
      try
      {
        if (u != null)
          this.PushItem(u);
        if (z != null)
          this.PushScope(z);
        if (ab != null)
          this.PushOutput(ab);
        if (y != null)
          this.PushResponder(y);
        // Title is set only when it is still null. In nested invocations, the first name wins.
        if (this.Options.Title == null)
          this.Options.Title = ad;
        j.yU(this, true);
      }
      finally
      {
        if (u != null)
          this.TryPopItem();
        if (z != null)
          this.TryPopScope();
        if (ab != null)
          this.TryPopOutput();
        if (y != null)
          this.TryPopResponder();
      }
    }

    public void InvokeCallback(string j, FeedData u, MelmeTro.RSBCallback y, FeedData z, FeedData ab)
    {
      this.Executor.PublishEvent(j, u, y, z, ab);
    }

    public FeedData CreateItem()
    {
      return new FeedData();
    }

    private void InitializeLoader()
    {
      // The loader chain wraps a ReflectionImport over Host and the connector's owner inside a
      // LibraryImport. GetWriter later returns this Options.Parent.
      this.Options.Parent = (IScriptLoader) new LibraryImport((IScriptLoader) new ReflectionImport(this.Host, this.connector.GetOwner()), this.Host);
    }

    public void RemoveUserItem(string j)
    {
      try
      {
        // The name is first normalized through ValueConverter.bw. An RSBException raised here or
        // below is swallowed, so a bad name removes nothing and raises nothing.
        string name = ValueConverter.bw(j);
        if ((int) CharAccessor.V<string>(name, 0, 'Ǎ', 390) == 95)
          return;
        FeedData item = (FeedData) this.GetItems().X(name);
        if (item != null)
        {
          this.GetItems().J(name);
          // The removed item's g field, where EnsureItem and GetOrAddItem store the name, is
          // cleared.
          item.g = "";
        }
      }
      catch (MelmeTro.RSBException ex)
      {
      }
    }

    public void NotifyListener()
    {
      if (this.Listener == null)
        return;
      this.Listener.qq(this);
    }

    /// <summary>
    /// For each name in the item table, appends a header with the name and a dashed rule, then one
    /// "name = value" line per attribute of that item. The attribute names come from yF(null,
    /// false) and the values from o(name).
    /// </summary>
    public string BuildItemsText()
    {
      string str = "";
      ListCursor cursor = this.GetItems().i();
      while (cursor.HasNext())
      {
        string name = cursor.Next() as string;
        str = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(str, "\nItem ", name, "\n", 173, '¢');
        str = EventDispatcher.JoinPair<string, string>(str, "--------------------------------------------------------\n", 421, 481);
        FeedData item = this.LookupItem(name);
        ObjectList attributes = item.yF((string) null, false) as ObjectList;
        for (int index = 0; index < attributes.t(); ++index)
        {
          try
          {
            str = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(str, "\n", attributes.v(index) as string, " = ", 126, 'q');
            str = EventDispatcher.JoinPair<string, string>(str, item.o(attributes.v(index) as string), 872, 812);
          }
          catch (System.Exception ex)
          {
            // If reading one value throws, the exception text from ArchiveException.k is appended
            // in its place and the loop continues with the next attribute.
            str = EventDispatcher.JoinPair<string, string>(str, ArchiveException.k(ex), 9, 77);
          }
        }
      }
      return str;
    }

    public FeedBase PeekResponder()
    {
      return (FeedBase) this.responderStack.b(0);
    }

    /// <summary>
    /// Reads the top of the output stack, not the item stack.
    /// </summary>
    public FeedData PeekItem()
    {
      return (FeedData) this.outputStack.b(0);
    }

    public ArgumentTable GetItems()
    {
      return this.Items;
    }

    public MelmeTro.GalveMexFormatter GetFeedFormatter(string j)
    {
      return this.Formatters.GetFeedFormatter(j, this) as MelmeTro.GalveMexFormatter;
    }

    public MelmeTro.RSBFormatter GetFormatter(string j)
    {
      return this.Formatters.GetFormatter(j, this) as MelmeTro.RSBFormatter;
    }

    /// <summary>
    /// Picks the argument layout by the method's parameter count. With the same count as y, the
    /// strings are passed as they are. With one more, a new OperationContext for this context is
    /// put first. Example: y = {"a","b"} and three parameters give {context, "a", "b"}. Any other
    /// count returns null without invoking.
    /// </summary>
    public object InvokeFunction(string j, string u, string[] y)
    {
      object result = null;
      try
      {
        System.Runtime.InteropServices._MethodInfo method = this.Formatters.GetFunction(j, u, y, this);
        if ((method as System.Reflection.MethodInfo).GetParameters().Length == y.Length)
        {
          result = FileServiceRouter.InvokeMethod<System.Reflection.MethodBase, object>((System.Reflection.MethodInfo) method, (object) null, y, 764, '˫');
        }
        else if ((method as System.Reflection.MethodInfo).GetParameters().Length == y.Length + 1)
        {
          object[] objArray = new object[(method as System.Reflection.MethodInfo).GetParameters().Length];
          objArray[0] = (object) new OperationContext(this);
          ArrayCopier.w(y, 0, objArray, 1, y.Length);
          result = FileServiceRouter.InvokeMethod<System.Reflection.MethodBase, object>(method as System.Reflection.MethodInfo, (object) null, objArray, 744, '˿');
        }
      }
      catch (System.Exception ex)
      {
        // Every exception is rethrown with this "could not be found" wording, including one raised
        // inside the invoked method.
        throw new MelmeTro.RSBException("rsb:invoke_function", "The function '" + j + "." + u + "' could not be found. The error was: " + ArchiveException.k(ex));
      }
      return result;
    }

    public FeedData FindItem(string j)
    {
      return this.TryFindItem(j) as FeedData;
    }

    /// <summary>
    /// Normalizes the name with bw, then returns an existing item even if its name is reserved. The
    /// '_' check applies only when a new item would be created.
    /// </summary>
    public FeedData EnsureItem(string j)
    {
      string str = ValueConverter.bw(j);
      FeedData item = this.GetItems().X(str) as FeedData;
      if (item == null)
      {
        if ((int) CharAccessor.V<string>(str, 0, 'ž', 309) == 95)
          throw new MelmeTro.RSBException("rsb:create_item", "Item names starting with the character '_' are reserved for internal items.Such items cannot be created.");
        item = new FeedData();
        this.GetItems().p(str, item);
        item.g = str;
      }
      return item;
    }

    /// <summary>
    /// Unlike EnsureItem, this does no normalization and no reserved-name check. That is why the
    /// constructor uses it for "_input", "_meta" and "_output".
    /// </summary>
    public FeedData GetOrAddItem(string j)
    {
      FeedData item = (FeedData) this.GetItems().X(j);
      if (item == null)
      {
        item = new FeedData();
        this.GetItems().p(j, item);
        item.g = j;
      }
      return item;
    }

    public MelmeTro.RSBItemFormatter GetItemFormatter(string j)
    {
      return this.Formatters.GetItemFormatter(j, this) as MelmeTro.RSBItemFormatter;
    }

    /// <summary>
    /// Normalizes like EnsureItem. An RSBException during lookup becomes null instead of
    /// propagating.
    /// </summary>
    public FeedData TryFindItem(string j)
    {
      try
      {
        return (FeedData) this.GetItems().X(ValueConverter.bw(j) as string);
      }
      catch (MelmeTro.RSBException ex)
      {
        return (FeedData) null;
      }
    }

    public FeedData LookupItem(string j)
    {
      // Uses the raw name with no normalization.
      return this.GetItems().X(j) as FeedData;
    }

    public int GetLevel()
    {
      return this.Level;
    }

    public FormatterLoader GetFormatters()
    {
      return this.Formatters;
    }

    public IScriptLoader GetWriter()
    {
      return this.Options.Parent as IScriptLoader;
    }

    public ITypeSource GetHost()
    {
      return (ITypeSource) this.Host;
    }

    public MelmeTro.RSBOperation GetOperation(string j)
    {
      return (MelmeTro.RSBOperation) this.Formatters.GetOperation(j, this);
    }

    public CompiledScript GetRenderer(string j)
    {
      return (CompiledScript) this.Formatters.GetCompiledScript(j, this);
    }

    public StreamAdapter2 GetScope()
    {
      return this.GetScopeValue() as StreamAdapter2;
    }

    public string GetLabel()
    {
      return this.Label as string;
    }

    /// <summary>
    /// Null or empty names become "_default". A counter starting at 1 is joined to the name until
    /// LookupItem finds nothing. Example: with "row1" taken and "row2" free, "row" yields "row2".
    /// The name is only checked, not added, and the lock on this instance is released in finally.
    /// </summary>
    public string ReserveUniqueName(string j)
    {
      if (j == null || S3FileService.S3Location.StringEquals<string, string>(j, "", 629, 527))
        j = "_default";
      MelmeTro.FeedOps.Diff.LockObject<object>(this, 253, 157);
      try
      {
        int index = 1;
        string name;
        do
        {
          name = RandomAccessFile.ConcatStrings<object, object>(j, (object) index++, 'ʌ', 674) as string;
        }
        while (this.LookupItem(name) != null);
        return name;
      }
      finally
      {
        System.Threading.Monitor.Exit((object) this);
      }
    }

    /// <summary>
    /// The child's constructor pushes its own "_meta" onto its output stack. That entry is dropped,
    /// and the parent's current output entry, which is taken off the parent's output stack, is
    /// stored as the child's "_meta" and pushed in its place.
    /// </summary>
    public BusContext CreateChild(FeedBase j, StreamAdapter2 u, StreamAdapter2 y)
    {
      BusContext child = new BusContext(this.connector, j, u, y);
      FeedData output = this.PopOutput();
      child.Items.p("_meta", output);
      child.TryPopOutput();
      child.PushOutput(output);
      // The child shares the parent's Bindings table by reference, so bindings set through either
      // context reach the same table.
      child.Bindings = this.Bindings;
      return child;
    }

    /// <summary>
    /// Only the four listed names create a service. Any other name, or null, returns null.
    /// </summary>
    public object CreateServiceByName(string j)
    {
      if (j == null)
        return (object) null;
      if (S3FileService.S3Location.StringEquals<string, string>(j, "file.service", 780, 886))
        return (object) new FileServiceRouter(this);
      if (S3FileService.S3Location.StringEquals<string, string>(j, "language.service", 704, 698))
        return (object) new LanguageService(this);
      if (S3FileService.S3Location.StringEquals<string, string>(j, "http.service", 996, 926))
        return (object) new HttpServiceHost();
      return S3FileService.S3Location.StringEquals<string, string>(j, "log.service", 657, 747) ? (object) new LogService(this) : (object) null;
    }

    public FeedBase PopResponder()
    {
      return this.responderStack.m() as FeedBase;
    }

    public FeedData PopItem()
    {
      return this.itemStack.m() as FeedData;
    }

    public FeedData PopOutput()
    {
      return (FeedData) this.outputStack.m();
    }

    public FeedData PopScope()
    {
      return this.scopeStack.m() as FeedData;
    }

    /// <summary>
    /// These TryPop methods return null instead of throwing when the stack operation fails. Invoke
    /// relies on this during cleanup.
    /// </summary>
    public FeedBase TryPopResponder()
    {
      try
      {
        return (FeedBase) this.responderStack.t();
      }
      catch (System.Exception ex)
      {
        return (FeedBase) null;
      }
    }

    public FeedData TryPopItem()
    {
      try
      {
        return (FeedData) this.itemStack.t();
      }
      catch (System.Exception ex)
      {
        return (FeedData) null;
      }
    }

    public FeedData TryPopOutput()
    {
      try
      {
        return (FeedData) this.outputStack.t();
      }
      catch (System.Exception ex)
      {
        return (FeedData) null;
      }
    }

    public FeedData TryPopScope()
    {
      try
      {
        return (FeedData) this.scopeStack.t();
      }
      catch (System.Exception ex)
      {
        return (FeedData) null;
      }
    }

    public void ApplyFormatOptions()
    {
      FeedData input = this.GetOrAddItem("_input");
      FeedData output = this.PopOutput();
      ObjectList attributes = (ObjectList) input.a("*");
      bool flag = false;
      for (int index = 0; index < attributes.t(); ++index)
      {
        string name = attributes.v(index) as string;
        string value = input.yw(name, true).v(0) as string;
        if (CertificateCodec2.StartsWithText<string, string>(name, "@", 202, 196))
        {
          // The flag is reset for each "@" attribute. It stays set only for "@format", whose name
          // is rewritten to "@" plus its value. Example: "@format=json" then matches the "@json"
          // branch, and "@format=xyz" matches nothing and sets Endpoint to "xyz" through the flag
          // branch.
          flag = false;
          if (S3FileService.S3Location.StringEquals<string, string>(name, "@format", 72, 50))
          {
            flag = true;
            name = EventDispatcher.JoinPair<string, string>("@", value, 528, 596);
          }
          if (S3FileService.S3Location.StringEquals<string, string>(name, "@html", 399, 501))
            this.Options.Endpoint = "html";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@html-x", 292, 350))
          {
            this.Options.Endpoint = "html";
            ValueConverter.b("ex_non_rss", this.Options);
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@info", 396, 502))
            this.Options.Header = "info";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@info-j", 578, 568))
          {
            this.Options.Endpoint = "info-j";
            this.Options.Header = "info";
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@x-http-method", 470, 428))
          {
            object method = output.yC("", false);
            // The lowercased method is written unless the output's current yC("", false) value is
            // a string other than "post" or "get" (compared ignoring case).
            if (!(method is string && !ByteConverter.EqualsIgnoreCase((string) method, "post") && !ByteConverter.EqualsIgnoreCase((string) method, "get")))
              output.yV("data:httpmethod", ObjectStack.ToLowerText<string>(value, 449, 508));
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@odata", 672, 730))
            this.Options.Endpoint = "odata";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@odataj", 287, 357))
            this.Options.Endpoint = "odata_json";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@infoxml", 202, 176))
          {
            this.Options.Endpoint = "infoxml";
            this.Options.Header = "info";
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@json", 878, 788))
            this.Options.Endpoint = "json";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@json-x", 213, 175))
          {
            this.Options.Endpoint = "json";
            ValueConverter.b("ex_non_rss", this.Options);
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@jsonp", 632, 514) || S3FileService.S3Location.StringEquals<string, string>(name, "@callback", 767, 645))
          {
            this.Options.Endpoint = "jsonp";
            // The callback name falls back in order to the first "callback" input value, then the
            // first "jsonp" value, then "jsonpResponse". Each step applies while
            // ValueConverter.b(value) holds.
            if (ValueConverter.b(value))
            {
              ObjectList callbacks = input.yw("callback", true);
              if (callbacks != null)
                value = callbacks.v(0) as string;
            }
            if (ValueConverter.b(value))
            {
              ObjectList callbacks = input.yw("jsonp", true);
              if (callbacks != null)
                value = callbacks.v(0) as string;
            }
            if (ValueConverter.b(value))
              value = "jsonpResponse";
            this.Options.Accept = value;
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@rss", 395, 497))
            this.Options.Endpoint = "rss";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@csv", 601, 547))
            this.Options.Endpoint = "csv";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@console", 123, 1))
            this.Options.Endpoint = "console";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@csv-x", 934, 988))
          {
            this.Options.Endpoint = "csv";
            ValueConverter.b("ex_non_rss", this.Options);
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@tsv", 866, 792))
            this.Options.Endpoint = "tsv";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@tsv-x", 360, 274))
          {
            this.Options.Endpoint = "tsv";
            ValueConverter.b("ex_non_rss", this.Options);
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@ctable", 645, 767))
            this.Options.IsCached = true;
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@infocon", 579, 569))
          {
            this.Options.Header = "info";
            this.Options.Endpoint = "infocon";
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@igoogle", 303, 341))
          {
            if (S3FileService.S3Location.StringEquals<string, string>(value, "info", 440, 450))
            {
              this.Options.Header = "info";
              this.Options.Endpoint = "googlegadgetinfo";
            }
            else
              this.Options.IsSecure = true;
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@xls", 638, 516))
          {
            this.Options.Endpoint = "iqy";
            this.Options.Header = "info";
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@xls-x", 837, 831))
          {
            this.Options.Endpoint = "iqy";
            this.Options.Header = "info";
            ValueConverter.b("ex_non_rss", this.Options);
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@atom", 772, 894))
            this.Options.Endpoint = "atom";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@csize", 400, 490))
            this.Options.Verb = value;
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@soap", 634, 512))
            this.Options.Endpoint = "soap";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@fmtoptions", 493, 407))
            ValueConverter.b(value, this.Options);
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@wsdl", 448, 442))
          {
            this.Options.Header = "info";
            this.Options.Endpoint = "wsdl";
          }
          else if (CertificateCodec2.StartsWithText<string, string>(name, "@odata", 493, 483))
            this.Options.Endpoint = "odata";
          else if (CertificateCodec2.StartsWithText<string, string>(name, "@dsdefault", 669, 659))
            this.Options.Endpoint = "dsdefault";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@phone", 960, 954))
            this.Options.Endpoint = "phone";
          else if (S3FileService.S3Location.StringEquals<string, string>(name, "@phoneinfo", 883, 777))
          {
            this.Options.Endpoint = "phoneinfo";
            this.Options.Header = "info";
          }
          else if (S3FileService.S3Location.StringEquals<string, string>(name, EventDispatcher.JoinPair<string, string>("@", AuthKeys.AuthToken, 940, 1000), 708, 702))
            this.Options.Encoding = value;
          else if (flag)
            this.Options.Endpoint = value;
          else if (name.StartsWith("@ns:"))
          {
            NamespaceDeclaration declaration = new NamespaceDeclaration();
            // Dropping the "@" and prefixing "xml" turns "@ns:a" with value "urn:x" into
            // "xmlns:a=urn:x". A namespace is added to input only when Parse yields a prefix.
            declaration.Parse("xml" + ByteConverter.SubstringFrom(name, 1) + "=" + value);
            if (declaration.Prefix != null)
              input.yz(declaration.Prefix, declaration.Uri);
          }
          else if (name.StartsWith("@xmlns:"))
          {
            NamespaceDeclaration declaration = new NamespaceDeclaration();
            declaration.Parse(ByteConverter.SubstringFrom(name, 1) + "=" + value);
            if (declaration.Prefix != null)
              input.yz(declaration.Prefix, declaration.Uri);
          }
          else
            input.yV(name, (ObjectList) null);
        }
      }
    }

    public void PushResponder(FeedBase j)
    {
      this.responderStack.W((object) j);
    }

    public void PushItem(FeedData j)
    {
      this.itemStack.W((object) j);
    }

    /// <summary>
    /// Takes the responder off the stack before calling yD. NotifyCurrentResponder calls yD on the
    /// top responder without removing it.
    /// </summary>
    public void NotifyResponder(FeedData j)
    {
      this.PopResponder().yD(this, j);
    }

    public void NotifyCurrentResponder(FeedData j)
    {
      ((FeedBase) this.responderStack.b(0)).yD(this, j);
    }

    public void PushOutput(FeedData j)
    {
      this.outputStack.W((object) j);
    }

    public void PushScope(FeedData j)
    {
      this.scopeStack.W((object) j);
    }

    public void RemoveResponder(FeedBase j)
    {
      this.responderStack.m((object) j, 0);
    }

    public void SetListener(my j)
    {
      this.Listener = j;
    }

    public void SetLevel(int j)
    {
      this.Level = j;
    }

    /// <summary>
    /// SetSource updates the Scope field through SetScopeValue, not the Source field.
    /// </summary>
    public void SetSource(StreamAdapter2 j)
    {
      this.SetScopeValue(j);
    }

    public void SetLabel(string j)
    {
      this.Label = j;
    }

    public void SetScopeValue(StreamAdapter2 j)
    {
      this.Scope = j;
    }

    public StreamAdapter2 GetScopeValue()
    {
      return this.Scope as StreamAdapter2;
    }

    public RequestContext GetOptions()
    {
      return (RequestContext) this.Options;
    }

    /// <summary>
    /// Every table entry that holds the same reference as j is repointed to u, and so is every
    /// matching scope stack entry. The item, output and responder stacks are not changed.
    /// </summary>
    public void ReplaceItem(FeedData j, FeedData u)
    {
      ListCursor cursor = this.Items.i();
      while (cursor.HasNext())
      {
        string name = cursor.Next() as string;
        if (this.Items.X(name) == (object) j)
          this.Items.p(name, u);
      }
      for (int index = 0; index < this.scopeStack.Q(); ++index)
      {
        if ((object) (this.scopeStack.b(index) as FeedData) == (object) j)
          this.scopeStack.m((object) u, index);
      }
    }

    public void RegisterItem(string j, FeedData u)
    {
      // The name is also added to Options.Cache before the item is stored.
      ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(this.Options.Cache, j, 879, 873);
      this.Items.p(j, u);
    }

    /// <summary>
    /// The name is normalized through LockHolder.NormalizeAlgorithm before lookup. A null name or a
    /// missing key returns null.
    /// </summary>
    public object GetObject(string j)
    {
      if (j != null)
      {
        string key = LockHolder.NormalizeAlgorithm<string>(j, 32, 'x');
        if (AesDecryptStream.TableHasKey<object, System.Collections.Hashtable>(this.objects, key, 'Ő', 379))
          return this.objects.X(key);
      }
      return (object) null;
    }

    public void SetObject(string j, object u)
    {
      if (j == null)
        throw new MelmeTro.RSBException("rsb:setObject", "The 'objName' can not be null.");
      string key = LockHolder.NormalizeAlgorithm<string>(j, 101, '=');
      // A null value removes the existing entry for the key. If the key is absent, nothing
      // happens.
      if (u != null)
      {
        this.objects.p(key, u);
      }
      else
      {
        if (!AesDecryptStream.TableHasKey<object, System.Collections.Hashtable>(this.objects, key, '\u0094', 191))
          return;
        this.objects.J(key);
      }
    }
  }
}
