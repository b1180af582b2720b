/*
 * Runs another script where an include element stands. When a language is set, it instead only
 * supplies the file's text through ReadFileText and GetLanguage. LoadEngine resolves the file,
 * takes a compiled script from the context or parses one with RsbScript, and caches it in
 * state.Table. ExecuteIncluded pushes the engine on the context's Validity stack while it runs,
 * which bounds nesting depth. Compiled lookup is enabled only by the second constructor.
 */
namespace QuadeRix 
{
  internal sealed class IncludeHandler : ISyntaxVisitor 
  {
    private FormatParser fileExpr;
    private bool resolveLocal;
    private bool useCompiled;
    private string workingDirectory;
    private MelmeTro.AppOps.SetRequestLogs.RequestLogExecState state;

    public IncludeHandler(XPathNode node) 
    {
      state.Table = new ObjectTable();
      resolveLocal = false;
      state.Label = null;
      this.useCompiled = false;
      workingDirectory = null;
      state.Context = node;
      // The scope's jjp value is the base for relative paths in LoadEngine and ReadFileText.
      workingDirectory = state.Context.scope.jjp;
      ListCursor cursor = (ListCursor)state.Context.Namespaces.GetIterator();
      while (cursor.HasNext()) 
      {
        ServerEntry attribute = (ServerEntry)cursor.Next();
        string name = attribute.GetKey();
        string value = attribute.GetExtra();
        bool isFile = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(name, 'Ϝ', 967), "file", 156, 164) || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(name, 'ƴ', 431), "document", 961, 1017);
        if (isFile) 
        {
          fileExpr = new FormatParser(value, state.Context);
        }
        else if (TextHelper2.Matches<string, string>(name, "resolvelocal", 419, 411)) 
        {
          // Only a value matching "true" turns resolvelocal on; any other value leaves it false.
          if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(value, 'ͅ', 862), "true", 31, 40)) 
          {
            resolveLocal = true;
          }
        }
        else if (TextHelper2.Matches<string, string>(name, "language", 332, 372)) 
        {
          state.Label = value;
        }
        else 
        {
          throw new RsbScriptException("rsb:include", TransferPump.ReplaceText<string, string, string>("Unknown attribute ", name, ".", 'ϓ', 'Ϙ'), state.Context);
        }
      }
      // When a language is set, the file's text is read instead of executed, so a non-empty file
      // expression is required.
      if (state.Label != null && (fileExpr == null || TextHelper2.Matches<string, string>(EdiHelpers.FormatAsString<object>(fileExpr, 'ş', 281), "", 507, 460))) 
      {
        throw new RsbScriptException("rsb:include", "The file to be included must be specified when language is set.", state.Context);
      }
      // With resolvelocal set and no language, the script is loaded at parse time from the
      // unevaluated expression text with no context. Its root keyword then becomes the parent
      // node's pendingValue.
      if (resolveLocal && state.Label == null && fileExpr != null) 
      {
        object root = LoadEngine(null, fileExpr.ToString()).GetRootKeyWord();
        state.Context.GetParent().pendingValue = (HelpPageBase)root;
      }
    }

    public void WriteTo(ScriptContext context) 
    {
      if (state.Label == null) 
      {
        context.Finish();
        context.SetLevel(state.Context.Position);
        ExecuteIncluded(this, context);
      }
    }

    public static void ExecuteIncluded(IncludeHandler handler, ScriptContext context) 
    {
      if (handler.state.Label == null) 
      {
        IKeywordResolver engine = handler.fileExpr == null ? null : handler.LoadEngine(context, handler.fileExpr.EvaluateRequired(context));
        if (engine != null) 
        {
          // Every running include pushes its engine. Once Depth exceeds 200, for example when a
          // script includes itself, the next include fails instead of recursing without end.
          if (context.Format.Validity.Depth() > 200) 
          {
            throw new RsbScriptException("rsb:include", "Unable to include file because scripts circular references.", handler.state.Context);
          }
          context.Format.Validity.P(engine);
          try 
          {
            engine.ExecRSB(context);
          }
          finally 
          {
            // Popped in finally so a failing include does not leave its engine on the stack and
            // inflate the depth seen by later includes.
            context.Format.Validity.P();
          }
        }
      }
    }

    public string GetLanguage() 
    {
      return state.Label;
    }

    public string ReadFileText() 
    {
      // Text is cached in state.Table under the resolved path, so each file is read once per
      // handler. The same table also holds LoadEngine's engines.
      string path = RsbUtilities.ResolvePath((ScriptContext)null, workingDirectory, EdiHelpers.FormatAsString<object>(fileExpr, '˖', 656));
      string text;
      if (SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(state.Table, path, 557, 'ɶ')) 
      {
        text = (string)state.Table.Get(path);
      }
      else 
      {
        string content = null;
        try 
        {
          content = RsbUtilities.ReadFile(null, path);
        }
        catch (MelmeTro.RSBException ex) 
        {
          throw new RsbScriptException("rsb:include", PathAndCryptoSupport.JoinPaths<string, string>("Unable to read the file specified in include.", ProtocolException.GetMessage(ex), 684, 651), state.Context);
        }
        state.Table.Set(path, content);
        text = content;
      }
      return text;
    }

    /// <summary>
    /// Returns the cached engine for this exact file string, or else resolves and loads it. A null
    /// or empty file gives null, and any failure is rethrown with the file name.
    /// </summary>
    private IKeywordResolver LoadEngine(ScriptContext context, string file) 
    {
      try 
      {
        string original = file;
        // The key is the string before resolution, so one file named two different ways is loaded
        // and cached twice.
        string key = file;
        if (SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(state.Table, key, 602, 'ȁ')) 
        {
          return (IKeywordResolver)state.Table.Get(key);
        }
        if (file != null && !TextHelper2.Matches<string, string>(file, "", 728, 751)) 
        {
          string directory = workingDirectory;
          if (SocketSupport.IndexOfChar<string>(file, '~', 300, 362) != -1) 
          {
            original = file = RsbUtilities.ResolveFullPath(context, file);
          }
          else if (directory != null) 
          {
            file = RsbUtilities.ResolvePath(context, directory, file);
          }
          string path = file;
          string baseDirectory = RsbUtilities.ReadResourceText(file);
          // With a context, ResolveLocalItem supplies both the path to load and its base
          // directory. Without one, as in the parse-time load, the base directory comes from
          // ReadResourceText.
          if (context != null) 
          {
            TextHelper2 info = RsbUtilities.ResolveLocalItem(context, file) as TextHelper2;
            baseDirectory = info.SecondaryText;
            path = info.PrimaryText;
          }
          // resolvelocal replaces that base directory with this handler's working directory.
          if (resolveLocal) 
          {
            baseDirectory = directory;
          }
          IKeywordResolver engine = null;
          if (this.useCompiled) 
          {
            // A compiled class that cannot be found shows up as null or an RSBException; either
            // way the script is then parsed from the file below.
            try 
            {
              string appPath = RsbUtilities.ResolveAppPath(file);
              if (RsbUtilities.IsNullOrEmpty(appPath)) 
              {
                appPath = file;
              }
              string className = TransferPump.ReplaceText<string, string, string>(CodeWriter.ToClassNameSimple(appPath), ".", CodeWriter.ToClassNameFromFile(appPath), '̖', '̝');
              engine = (IKeywordResolver)context.GetFilter(className);
              if (engine != null) FileScript.AttachRoot(context, engine, workingDirectory, original);
            }
            catch (MelmeTro.RSBException) 
            {
            }
          }
          if (engine == null) 
          {
            RsbScript script = new RsbScript(path, baseDirectory);
            script.LoadFile();
            engine = (IKeywordResolver)script;
            // Links the parsed script's root under this include element, as child and parent both.
            if (state.Context != null) 
            {
              state.Context.AppendChild(script.RootNode);
              script.RootNode.SetParent(state.Context);
            }
          }
          if (engine != null) 
          {
            state.Table.Set(key, engine);
            return engine;
          }
        }
      }
      catch (System.Exception ex) 
      {
        throw new RsbScriptException("rsb:include", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Could not include file ", file, ". ", ProtocolException.GetMessage(ex), 'Ǵ', 464), state.Context);
      }
      return null;
    }

    /// <summary>
    /// Used without a node. It turns compiled lookup on and keeps resolvelocal off. state.Context
    /// is not assigned here, so LoadEngine skips attaching parsed roots and Compile writes no field
    /// reference.
    /// </summary>
    public IncludeHandler(string file, string language, string directory) 
    {
      state.Table = new ObjectTable();
      resolveLocal = false;
      state.Label = null;
      this.useCompiled = false;
      workingDirectory = null;
      this.useCompiled = true;
      resolveLocal = false;
      if (file != null) 
      {
        fileExpr = new FormatParser(file, (XPathNode)null);
      }
      state.Label = language;
      workingDirectory = directory;
    }

    public void Compile(CodeWriter writer) 
    {
      if (state.Context != null) 
      {
        writer.WriteFieldReference(state.Context).NewLine();
      }
      CodeWriter call = writer.Write("RSBIncludeKeyWord").Write(".Exec(");
      string keyword = "RSBIncludeKeyWord";
      // The emitted Exec call receives the file expression, the language (which may be null) and
      // the working-directory call.
      object[] arguments = new object[3];
      arguments[0] = fileExpr;
      arguments[1] = state.Label;
      arguments[2] = "getWorkingDirectory()";
      call.q(keyword, arguments).Write(", ").S().Write(")").EndStatement();
    }
  }
}
