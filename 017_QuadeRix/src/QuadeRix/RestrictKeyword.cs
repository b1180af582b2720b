/*
 * Implements the rsb:restrict script keyword, which runs or compiles its child nodes only when the
 * current request passes an access check, and otherwise runs an attached else block. The node
 * constructor reads the user, role, authtoken and visibility attributes into FormatParser
 * expressions kept on a shared ListViewState. A second constructor builds the same state from
 * strings so that compiled code can recreate it. IsAuthorized evaluates those expressions into
 * comma-separated lists and matches them against the request's user, roles and token; it then
 * falls back to Authorize and Authenticate operations and answers 401 on failure. WriteTo, Compile
 * and CompileInit drive that check at run time or emit code that performs it.
 */
using MelmeTro;
using QuadeRix;
namespace QuadeRix
{
  internal sealed class RestrictKeyword : ISyntaxVisitor, INodeVisitor
  {
    /// <summary>
    /// Mode 1 writes nothing here. In any other mode IsAuthorized runs first, so a failed check has
    /// already set the 401 response before the else block stored by AttachChild, if any, is
    /// written. On success every child node whose pendingValue is an ISyntaxVisitor is written in
    /// order, and children without one are skipped.
    /// </summary>
    public void WriteTo(ScriptContext context)
    {
      if (Mode != 1)
      {
        if (IsAuthorized(context))
        {
          var children = state.x.CollectNodes();
          var cursor = (children as UntypedList).GetIterator();
          while (((ListCursor)cursor).HasNext())
          {
            NodeBase2 node = (XPathNode)((ListCursor)cursor).Next();
            var visitor = (ISyntaxVisitor)(node as XPathNode).pendingValue;
            if ((ISyntaxVisitor)visitor != null) (visitor as ISyntaxVisitor).WriteTo(context);
          }
        }
        else
        {
          if (this.elseBlock != null) this.elseBlock.WriteTo(context);
        }
      }
    }
    /// <summary>
    /// RootMode marks a keyword with no child nodes, which must sit at the top of the script;
    /// RestrictMode marks one that wraps a body. The node constructor picks between them.
    /// </summary>
    public const int RootMode = 0;
    public const int RestrictMode = 1;
    /// <summary>
    /// Set from the visibility attribute: the value "local" makes it false and any other value
    /// makes it true. It defaults to true and is passed through to compiled code.
    /// </summary>
    public bool IsLocalVisibility;
    public int Mode;
    /// <summary>
    /// Else branch taken from AttachChild; null when none was attached.
    /// </summary>
    private ISyntaxVisitor elseBlock;
    /// <summary>
    /// Expression for the user attribute; its comma-separated result refills state.t on each
    /// IsAuthorized call.
    /// </summary>
    private FormatParser userFilter;
    /// <summary>
    /// Role names from the last evaluation of the role expression held in state.u; starts empty.
    /// </summary>
    private UntypedList roles;
    /// <summary>
    /// Error message and code from the most recent Authorize or Authenticate result, read back
    /// through GetAccessMessage and GetAccessDetail.
    /// </summary>
    private string accessMessage;
    private string accessDetail;
    /// <summary>
    /// Path of the script this keyword came from; IsAuthorized sends it to the Authorize operation,
    /// made relative to context.Format.D when possible.
    /// </summary>
    private string sourceName;
    private VarFunction.ListViewState state;
    public RestrictKeyword(XPathNode node)
    {
      state = new VarFunction.ListViewState();
      this.IsLocalVisibility = true;
      Mode = 0;
      state.u = null;
      userFilter = null;
      state.W = null;
      // All lists start empty rather than null, so IsAuthorized can walk them even when an
      // attribute is missing.
      state.t = new UntypedList();
      roles = new UntypedList();
      state.I = new UntypedList();
      this.accessMessage = "";
      this.accessDetail = "";
      sourceName = null;
      var root = node;
      state.x = root;
      sourceName = state.x.scope.jjo;
      this.elseBlock = null;
      var children = state.x.CollectNodes();
      // Any child node switches to RestrictMode. For example, a restrict element with one nested
      // element gets Mode 1, while an empty one stays in Mode 0.
      if (children is UntypedList && ((UntypedList)children).CountItems() > 0)
      {
        this.Mode = 1;
      }
      // A childless keyword must have a parent whose pendingValue is a HelpPageBase. CreateKeyword
      // is run on the parent before that pendingValue is tested, and any other parent aborts
      // parsing.
      if (this.Mode == 0)
      {
        KeywordParser.CreateKeyword(node.GetParent());
        if (!(node.GetParent().pendingValue is HelpPageBase))
        {
          throw new RsbScriptException("rsb:restrict", "rsb:restrict can only appear at the top of the script.", node);
        }
      }
      // Each attribute is compared with user, then role, authtoken and visibility, and the first
      // match wins. Any other name throws, so a misspelling such as roles fails at parse time.
      var cursor = node.Namespaces.GetIterator();
      while (((ListCursor)cursor).HasNext())
      {
        var entry = (ServerEntry)((ListCursor)cursor).Next();
        string attrName = entry.GetKey();
        string attrValue = entry.GetExtra();
        if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(attrName, '\u035D', 838), "user", 75, 115))
        {
          // Values are kept as FormatParser expressions bound to the node rather than as plain
          // strings, so they are evaluated against the ScriptContext at check time.
          userFilter = new FormatParser(attrValue, state.x);
        }
        else
        {
          if (TextCodec.EqualsIgnoreCase(attrName, "role"))
          {
            state.u = new FormatParser(attrValue, state.x);
          }
          else
          {
            if (TextCodec.EqualsIgnoreCase(attrName, "authtoken"))
            {
              state.W = new FormatParser(attrValue, state.x);
            }
            else
            {
              if (TextCodec.EqualsIgnoreCase(attrName, "visibility"))
              {
                this.IsLocalVisibility = !TextCodec.EqualsIgnoreCase(attrValue, "local");
              }
              else
              {
                throw new RsbScriptException("rsb:restrict", "Unknown attribute " + attrName + ".", node);
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Returns true as soon as one local rule matches: a listed user name, a role the request's
    /// user is in, or a listed token. Only when none of these matches are the Authorize,
    /// Authenticate and retry Authorize operations called. Besides the result, it updates
    /// accessMessage and accessDetail and stores an authorized user in the _rsb cache. On failure
    /// within a request, it sets a 401 response with a Basic challenge.
    /// </summary>
    public bool IsAuthorized(ScriptContext context)
    {
      var authorized = false;
      // Expressions are re-evaluated on every call, so the lists follow the current context; an
      // absent attribute leaves its list as it was. For example, a user value evaluating to
      // "ann,bob" is split on commas into ann and bob.
      if (userFilter != null)
      {
        state.t = RsbUtilities.SplitTokens(userFilter.EvaluateRequired(context), ",");
      }
      if (state.u != null)
      {
        roles = RsbUtilities.SplitTokens(state.u.EvaluateRequired(context), ",");
      }
      if (state.W != null)
      {
        state.I = RsbUtilities.SplitTokens(state.W.EvaluateRequired(context), ",");
      }
      // The request wrapper is an IFileAccessor only when a request is being served. Otherwise
      // userName stays null and the token can come only from context.Format.E.
      var requestContext = ContextFactory.CreateWrapper();
      string userName = null;
      string authToken = null;
      var tokenFromUrl = false;
      if (requestContext as IFileAccessor != null)
      {
        userName = ((IFileAccessor)requestContext).GetUserName();
        // Token lookup order: the first form field, the second form field, the request item named
        // "@" plus AuthTokenField, a path segment found by ExtractUserName, and finally
        // context.Format.E. Each source is tried only while the token is still null.
        authToken = ((IFileAccessor)requestContext).CreateRequest().GetFormValue(ConnectionFieldNames.EvdeFenAuthTokenField);
        if (authToken == null) authToken = (requestContext as IFileAccessor).CreateRequest().GetFormValue(ConnectionFieldNames.MelmeTroAuthTokenField);
        if (authToken == null)
        {
          authToken = (requestContext as IFileAccessor).CreateRequest().GetItem("@" + ConnectionFieldNames.AuthTokenField);
          // tokenFromUrl records whether FindTextIndex finds the "@" field name in the raw URL at
          // a position above zero; it is later sent to Authenticate.
          tokenFromUrl = ConnectionHandlerBase2.FindTextIndex<string, string>((requestContext as IFileAccessor).CreateRequest().GetRawUrl(), "@" + ConnectionFieldNames.AuthTokenField, 1005, 901) > 0;
        }
        if (authToken == null)
        {
          // ExtractUserName returns the text after "@" in a path segment, so a token taken from
          // there also counts as coming from the URL.
          authToken = ExtractUserName((IFileAccessor)requestContext);
          if (authToken != null)
          {
            tokenFromUrl = true;
          }
        }
      }
      if (authToken == null)
      {
        authToken = context.Format.E;
      }
      // User names are only checked when the request supplied one; a null userName skips both this
      // check and the role check.
      if (state.t != null && userName != null)
      {
        for (var i = 0; i < state.t.CountItems(); i++)
        {
          var allowedUser = (string)state.t.GetAt(i);
          if (TextCodec.EqualsIgnoreCase(userName, allowedUser))
          {
            authorized = true;
            break;
          }
        }
      }
      // Each later check runs only while authorized is still false. The userName guard also means
      // this IFileAccessor cast is reached only when a request wrapper supplied the name.
      if (roles != null && !authorized && userName != null)
      {
        for (var i = 0; i < roles.CountItems(); i++)
        {
          var role = (string)roles.GetAt(i);
          if (((IFileAccessor)requestContext).IsInRole2(role))
          {
            authorized = true;
            break;
          }
        }
      }
      // Tokens are compared with TextHelper2.Matches, unlike user names. A token from any lookup
      // source, including context.Format.E, takes part.
      if (state.I != null && !authorized && authToken != null)
      {
        for (var i = 0; i < state.I.CountItems(); i++)
        {
          var allowedToken = (string)state.I.GetAt(i);
          if (TextHelper2.Matches<string, string>(authToken, allowedToken, 713, 766))
          {
            authorized = true;
            break;
          }
        }
      }
      // Remote checks run through an OperationContext built on a clone of the context, with Format
      // copied over from the original.
      if (!authorized)
      {
        var scriptContext = (ScriptContext)context.Clone(context.PeekTopService(), context.configSource, context.config);
        scriptContext.Format = context.Format;
        var operationContext = new OperationContext(scriptContext);
        var scriptPath = RsbUtilities.ToForwardSlashes(sourceName);
        var rootPath = RsbUtilities.ToForwardSlashes(context.Format.D);
        // The script path is made relative when the root path is found in it and is shorter. For
        // example, root C:/site (7 characters) and script C:/site/a.rsb give /a.rsb, while a root
        // that is not found leaves the full path.
        if (ConnectionHandlerBase2.FindTextIndex<string, string>(scriptPath, rootPath, 266, 354) != -1 && EncodeStream.GetStringLength<string>(rootPath, 813, 794) < EncodeStream.GetStringLength<string>(scriptPath, 637, 586))
        {
          scriptPath = TextCodec.TailOfString(scriptPath, EncodeStream.GetStringLength<string>(rootPath, 635, 588));
        }
        // The Authorize item carries the user, an empty roles value, and the HTTP method and
        // client address. Outside a request it carries a value from the base item instead of those
        // two. It also carries the script path and the token.
        var item = operationContext.CreateItem();
        item.SetAttr(ConnectionFieldNames.UserField, userName);
        (item as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.RolesField, "");
        if ((IFileAccessor)requestContext != null)
        {
          (item as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.MethodField, ((IFileAccessor)requestContext).CreateRequest().GetHttpMethod()); item.SetAttr(ConnectionFieldNames.IpAddressField, ((IFileAccessor)requestContext).CreateRequest().GetUserHostAddress());
        }
        else
        {
          (item as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.MethodField, context.PeekBaseItem().GetAttributeValue(""));
        }
        item.SetAttr(ConnectionFieldNames.ScriptField, scriptPath);
        item.SetAttr(ConnectionFieldNames.AuthTokenField, authToken);
        var result = operationContext.GetFeed(RsbConnection2.AuthorizeOperation, item as MelmeTro.RSBItem);
        // Only the first result item is read, and allow must equal "true" under EqualsIgnoreCase.
        // Its message and code are kept even when access is refused.
        if (result is MelmeTro.RSBItem[] && ((MelmeTro.RSBItem[])result).Length > 0)
        {
          var first = (result as MelmeTro.RSBItem[])[0];
          var allow = (first as MelmeTro.RSBItem).GetAttr(ConnectionFieldNames.AllowField);
          this.accessMessage = (first as MelmeTro.RSBItem).GetAttr(ConnectionFieldNames.ErrorMessageField);
          this.accessDetail = first.GetAttr(ConnectionFieldNames.ErrorCodeField);
          if (allow is string && TextCodec.EqualsIgnoreCase(allow, "true"))
          {
            authorized = true;
          }
        }
        // Second chance: credentials from an Authorization header are authenticated, then
        // Authorize is asked again with the possibly updated user name.
        if (!authorized)
        {
          string password = "";
          string loginUser = userName;
          string authMethod = "";
          if ((IFileAccessor)requestContext != null)
          {
            var headers = context.LookupItem(HttpHeaderItem.HttpHeaderName);
            var authorization = (string)(headers as ChannelInfo).GetAttributeValue("Authorization");
            // A header such as "Basic abc" is split on a space into scheme and rest. Only a scheme
            // matching basic has its credentials passed through ToCharSequence and split on ":"
            // into user and password. Other schemes keep the request's user name and send an empty
            // password.
            if (authorization != null && EncodeStream.GetStringLength<string>(authorization, 308, 259) > 0)
            {
              var parts = TextCodec.SplitSimple(authorization, " ");
              if (parts.Length > 1)
              {
                authMethod = parts[0];
                string credentials = parts[1];
                if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(authMethod, 'Ö', 205), "basic", 606, 617))
                {
                  credentials = RsbUtilities.ToCharSequence(credentials);
                  loginUser = TextCodec.SplitSimple(credentials, ":")[0];
                  password = TextCodec.SplitSimple(credentials, ":")[1];
                }
              }
            }
          }
          // Authenticate is called only when there is a non-empty user name or token to send;
          // tokenFromUrl is sent as text.
          if (((loginUser is string && EncodeStream.GetStringLength<string>(loginUser, 36, 19) > 0) || (authToken is string && EncodeStream.GetStringLength<string>(authToken, 836, 883) > 0)))
          {
            var authItem = operationContext.CreateItem();
            (authItem as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.UserField, loginUser);
            (authItem as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.PasswordField, password);
            authItem.SetAttr(ConnectionFieldNames.AuthMethodField, authMethod);
            (authItem as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.AuthTokenField, authToken);
            authItem.SetAttr(ConnectionFieldNames.AuthTokenFromUrlField, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", tokenFromUrl, 685, 672));
            result = (operationContext as MelmeTro.RSBContext).GetFeed(RsbConnection2.AuthenticateOperation, authItem as MelmeTro.RSBItem);
            if (result != null && ((MelmeTro.RSBItem[])result).Length > 0)
            {
              var first = (result as MelmeTro.RSBItem[])[0];
              var allow = (first as MelmeTro.RSBItem).GetAttr(ConnectionFieldNames.AllowField);
              this.accessMessage = (first as MelmeTro.RSBItem).GetAttr(ConnectionFieldNames.ErrorMessageField);
              this.accessDetail = (first as MelmeTro.RSBItem).GetAttr(ConnectionFieldNames.ErrorCodeField);
              // After a successful login the user name is reread from the request and, if still
              // empty, taken from the result's user field, so that the retry below can authorize
              // that user.
              if (allow is string && TextCodec.EqualsIgnoreCase(allow, "true"))
              {
                if (requestContext as IFileAccessor != null) userName = ((IFileAccessor)requestContext).GetUserName();
                if (userName == null || EncodeStream.GetStringLength<string>(userName, 366, 345) == 0)
                  userName = first.GetAttr(ConnectionFieldNames.UserField);
              }
            }
          }
          // The retry builds the same kind of item as the first Authorize call, without the token
          // field. A true allow here is the last way to succeed.
          if (((userName is string && EncodeStream.GetStringLength<string>(userName, 772, 819) > 0) || (authToken is string && EncodeStream.GetStringLength<string>(authToken, 928, 919) > 0)))
          {
            var retryItem = operationContext.CreateItem();
            retryItem.SetAttr(ConnectionFieldNames.UserField, userName);
            (retryItem as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.RolesField, "");
            if (requestContext as IFileAccessor != null)
            {
              (retryItem as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.MethodField, ((IFileAccessor)requestContext).CreateRequest().GetHttpMethod()); retryItem.SetAttr(ConnectionFieldNames.IpAddressField, ((IFileAccessor)requestContext).CreateRequest().GetUserHostAddress());
            }
            else
            {
              (retryItem as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.MethodField, context.PeekBaseItem().GetAttributeValue(""));
            }
            (retryItem as MelmeTro.RSBItem).SetAttr(ConnectionFieldNames.ScriptField, scriptPath);
            result = (operationContext as MelmeTro.RSBContext).GetFeed(RsbConnection2.AuthorizeOperation, retryItem as MelmeTro.RSBItem);
            if (result is MelmeTro.RSBItem[] && ((MelmeTro.RSBItem[])result).Length > 0)
            {
              var first = (result as MelmeTro.RSBItem[])[0];
              var allow = first.GetAttr(ConnectionFieldNames.AllowField);
              this.accessMessage = (first as MelmeTro.RSBItem).GetAttr(ConnectionFieldNames.ErrorMessageField);
              this.accessDetail = (first as MelmeTro.RSBItem).GetAttr(ConnectionFieldNames.ErrorCodeField);
              if (allow is string && TextCodec.EqualsIgnoreCase(allow, "true"))
              {
                authorized = true;
              }
            }
          }
        }
      }
      // An authorized, non-empty user name becomes the DefaultValue of the _rsb cache object in
      // context.objects.
      if (authorized && userName is string && EncodeStream.GetStringLength<string>(userName, 266, 317) > 0)
      {
        var cache = (CacheAttributes)context.objects.Get("_rsb");
        cache.DefaultValue = userName;
      }
      // A refused request gets a WWW-Authenticate Basic challenge and status 401, set both in the
      // _response item and on the response itself. That challenge lets a client resend the Basic
      // credentials parsed above.
      if (!authorized && requestContext as IFileAccessor != null)
      {
        var headers = context.LookupItem(HttpHeaderItem.HttpHeaderName);
        (headers as ChannelInfo).WriteAttr("WWW-Authenticate", "Basic realm=\"EvdeFen Web Server\"");
        var response = context.LookupItem("_response");
        ((ChannelInfo)response).WriteAttr("statuscode", "401");
        ((ChannelInfo)response).WriteAttr("statusdescription", "Unauthorized.");
        ((IFileAccessor)requestContext).CreateResponse().SetStatus(401, "Unauthorized.");
      }
      return authorized;
    }
    /// <summary>
    /// Meaningful after IsAuthorized; stays empty until an operation result supplies a message.
    /// </summary>
    public string GetAccessMessage()
    {
      System.IComparable message = this.accessMessage;
      return (string)message;
    }
    public string GetAccessDetail()
    {
      System.Collections.Generic.IEnumerable<char> detail = this.accessDetail;
      return (string)detail;
    }
    /// <summary>
    /// An else child is removed from the node's children, so the body loops in WriteTo and Compile
    /// skip it, and it is kept as the branch for a failed check. Other children are left in place.
    /// </summary>
    public void AttachChild(XPathNode child)
    {
      if (child.pendingValue is ElseElement)
      {
        state.x.RemoveChild(child);
        this.elseBlock = (ElseElement)child.pendingValue;
      }
    }
    public static string ExtractUserName(IFileAccessor accessor)
    {
      string token = null;
      if (accessor != null)
      {
        var requestPath = (string)accessor.CreateRequest().GetRawUrl();
        var basePath = (string)accessor.CreateRequest().GetApplicationPath();
        var relativePath = TextCodec.TailOfString(requestPath, EncodeStream.GetStringLength<string>(basePath, 504, 463));
        if (EncodeStream.GetStringLength<string>(relativePath, 56, 15) > 1)
        {
          var segments = TextCodec.SplitSimple(relativePath, "/");
          foreach (var segment in segments)
          {
            if (TextHelper2.Matches<string, string>(segment, "@", 927, 935) && EncodeStream.GetStringLength<string>(segment, 443, 396) > 1)
            {
              token = TextCodec.TailOfString(segment, 1);
              break;
            }
          }
        }
      }
      return token;
    }
    /// <summary>
    /// Recreates a keyword from the values that CompileInit and Compile emit. The expressions are
    /// parsed without a node, no else block is attached, and source names the script.
    /// </summary>
    public RestrictKeyword(int mode, string users, string roleNames, string authTokens, bool isLocalVisibility, string source)
    {
      state = new VarFunction.ListViewState();
      this.IsLocalVisibility = true;
      Mode = 0;
      state.u = null;
      userFilter = null;
      state.W = null;
      state.t = new UntypedList();
      roles = new UntypedList();
      state.I = new UntypedList();
      this.accessMessage = "";
      this.accessDetail = "";
      sourceName = null;
      this.Mode = mode;
      if (users != null)
      {
        this.userFilter = new FormatParser(users, (XPathNode)null);
      }
      if (roleNames != null)
      {
        state.u = new FormatParser(roleNames, (XPathNode)null);
      }
      if (authTokens != null)
      {
        state.W = new FormatParser(authTokens, (XPathNode)null);
      }
      this.IsLocalVisibility = isLocalVisibility;
      sourceName = source;
    }
    /// <summary>
    /// Emits code for a root-mode keyword: a field reference for its node if it has one, then a
    /// construction of RSBRestrictKeyWord. The arguments are Mode, the three expressions,
    /// visibility and a getFileBeingParsed() call, in the order the six-argument constructor takes
    /// them. Returns what writer.b yields, as a string.
    /// </summary>
    public string CompileInit(CodeWriter writer)
    {
      if (Mode == 1) throw new MelmeTro.RSBException("rsb:compile", "The block RSBRestrictKeyWord only should not be compiled via compileInit.");
      if (state.x != null) { writer.WriteFieldReference(state.x).NewLine(); }
      var result = writer.b("RSBRestrictKeyWord", new object[] { Mode, userFilter, state.u, state.W, IsLocalVisibility, "getFileBeingParsed()" });
      writer.EndStatement();
      return result as string;
    }
    /// <summary>
    /// Emits an if statement that constructs the keyword and calls isAuthorized, with each child
    /// visitor compiled inside. An else branch is added from elseBlock when present, then a closing
    /// brace, with the Indent and Outdent calls keeping the nesting balanced.
    /// </summary>
    public void Compile(CodeWriter writer)
    {
      if (Mode == 0) throw new MelmeTro.RSBException("rsb:compile", "The file RSBRestrictKeyWord only should be compiled via RSBRootKeyWord.");
      if (state.x != null) { writer.WriteFieldReference(state.x).NewLine(); }
      writer.Write("if (").q("RSBRestrictKeyWord", new object[] { Mode, userFilter, state.u, state.W, IsLocalVisibility, "getFileBeingParsed()" }).Write(".isAuthorized(").S().Write(")) {").NewLine().Indent();
      var children = state.x.CollectNodes();
      var cursor = (children as UntypedList).GetIterator();
      while (((ListCursor)cursor).HasNext())
      {
        var node = (XPathNode)(cursor as ListCursor).Next();
        var visitor = (ISyntaxVisitor)(node as XPathNode).pendingValue;
        if (visitor as ISyntaxVisitor != null) (visitor as ISyntaxVisitor).Compile(writer);
      }
      if (this.elseBlock != null)
      {
        writer.Outdent().Write("} else {").NewLine().Indent();
        this.elseBlock.Compile(writer);
      }
      writer.Outdent().Write("}").NewLine();
    }
    public string GetSourceName()
    {
      System.IEquatable<string> name = sourceName;
      return (string)name;
    }
    public void SetSourceName(string name)
    {
      sourceName = name;
    }

      /// <summary>
      /// Sets details on the error; a details value that is not a string reaches SetDetails as null
      /// because of the as cast.
      /// </summary>
      internal static void SetExceptionDetails<T0, T1>(T0 error, T1 details, int key1, int key2) where T0 : MelmeTro.RSBException where T1 : class
      {
          error.SetDetails(details as string);
      }
  }
}
