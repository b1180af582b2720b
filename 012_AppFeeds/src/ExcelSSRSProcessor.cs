/*
 * Exposes parts of the current HTTP exchange and request state as named variable sources, each
 * tagged in its constructor with a fixed prefix string stored in b. Reads and writes arrive as
 * names that may carry a "prefix:" part, and each source routes them to the HTTP context or
 * RequestContext it captured at construction. CreateScoped hands back a filtered copy, and
 * ListKeys reports the names a source can supply. ElseElement renders the children of an else
 * block under an allowed parent. FormatterSpec resolves an attribute, item or feed, runs a named
 * or default formatter over it, and wraps any failure in a descriptive TemplateException.
 */
using MelmeTro;
using System;
using System.IO;

namespace App.Feeds
{
  /// <summary>
  /// Variable source over the current HTTP request; names are "prefix:key", or a bare key, which
  /// reads the value from request.m.
  /// </summary>
  internal sealed class RequestVariables : VariableSource
  {
    /// <summary>
    /// Wildcard pattern applied in ListKeys alongside the caller's pattern; "*" admits every name,
    /// and CreateScoped replaces it.
    /// </summary>
    public string Filter = "*";
    private HttpContextInfo httpContext = null;

    public RequestVariables()
    {
      // Captured once from ContextFactory.Hc(); when it is null every read returns null, ListKeys
      // returns an empty list and SetValue returns without acting.
      this.httpContext = ContextFactory.Hc();
      this.b = RequestVariables.Prefix;
    }

    /// <summary>
    /// Builds a fresh instance over the current context with the given filter; flag is not read.
    /// </summary>
    public override VariableStore CreateScoped(string filter, bool flag)
    {
      RequestVariables scoped = new RequestVariables();
      scoped.Filter = filter;
      return scoped;
    }

    /// <summary>
    /// Splits at the first colon and picks the request accessor by the lowercased prefix; an
    /// unknown prefix or a missing context yields null.
    /// </summary>
    public override string GetValue(string name, bool flag)
    {
      string prefix = "";
      string key = name;
      string value = null;
      int separator = name.IndexOf(":");
      if (separator != -1)
      {
        // For "QString:id" the separator is 7, prefix becomes "qstring" and key "id" keeps its
        // case; "server:a:b" gives key "a:b", since only the first colon splits.
        prefix = StringHelper.y(name, 0, separator).ToLower();
        key = StringHelper.cu(name, separator + 1);
      }
      if (this.httpContext != null)
      {
        HttpRequestInfo request = this.httpContext.c();
        if (prefix.Equals(""))
        {
          // The bare name "body" matches case-insensitively, and an IOException from request.w()
          // is rethrown as an RSBException tagged "_request.body".
          if (name.ToLower().Equals("body"))
          {
            try
            {
              string body = request.w();
              return body;
            }
            catch (IOException ex)
            {
              throw new RSBException("_request.body", "Could not read request body." + ExceptionHelper.cy(ex));
            }
          }
          else
            value = request.m(key);
        }
        else if (prefix.Equals("qstring") || prefix.Equals("querystring"))
          value = request.P(key);
        else if (prefix.Equals("form"))
          value = request.n(key);
        else if (prefix.Equals("server"))
          value = request.F(key);
        else if (prefix.Equals("auth"))
        {
          // Under the auth prefix only "isauthenticated" in any case gives a value, the text form
          // of request.b(); any other key leaves null.
          if (key.ToLower().Equals("isauthenticated"))
            value = request.b().ToString();
        }
        else if (prefix.Equals("other") && key.ToLower().Equals("applicationpath"))
          value = request.c() ?? "";
      }
      return value;
    }

    /// <summary>
    /// Lists query, form and server keys with their "qstring:", "form:" and "server:" prefixes,
    /// each passing both pattern and Filter; a null pattern counts as "*".
    /// </summary>
    public override ItemList ListKeys(string pattern, bool flag)
    {
      if (pattern == null)
        pattern = "*";
      ItemList keys = new ItemList();
      string[] ownKeys = new string[1]{ "body" };
      if (this.httpContext != null)
      {
        string[] queryKeys = this.httpContext.c().u();
        for (int index = 0; index < queryKeys.Length; ++index)
        {
          string key = "qstring:" + queryKeys[index];
          if (NameMatcher.cu(key, pattern) && NameMatcher.cu(key, this.Filter))
            keys.Add((object) key);
        }
        string[] formKeys = this.httpContext.c().V();
        for (int index = 0; index < formKeys.Length; ++index)
        {
          string key = "form:" + formKeys[index];
          if (NameMatcher.cu(key, pattern) && NameMatcher.cu(key, this.Filter))
            keys.Add((object) key);
        }
        string[] serverKeys = this.httpContext.c().l();
        for (int index = 0; index < serverKeys.Length; ++index)
        {
          string key = "server:" + serverKeys[index];
          if (NameMatcher.cu(key, pattern) && NameMatcher.cu(key, this.Filter))
            keys.Add((object) key);
        }
        // "body" is added last and is tested against Filter alone, so a caller pattern such as
        // "form:*" still lets it through when Filter is "*".
        for (int index = 0; index < ownKeys.Length; ++index)
        {
          string key = ownKeys[index];
          if (NameMatcher.cu(key, this.Filter))
            keys.Add((object) key);
        }
      }
      return keys;
    }

    /// <summary>
    /// Only a key equal to "transfer" is accepted, whatever prefix it carries; any other key throws
    /// an RSBException.
    /// </summary>
    public override void SetValue(string name, string value)
    {
      string prefix = "";
      string key = name;
      int separator = name.IndexOf(":");
      if (separator != -1)
      {
        prefix = StringHelper.y(name, 0, separator).ToLower();
        key = StringHelper.cu(name, separator + 1);
      }
      if (key.Equals("transfer"))
      {
        // Without a context the transfer request is dropped silently instead of throwing.
        if (this.httpContext == null)
          return;
        this.httpContext.c().l(value);
      }
      else
        throw new RSBException("rsb:item", "You cannot set this attribute of the http request.");
    }

    public static string Prefix = "_request";
  }

  /// <summary>
  /// Variable source over the current HTTP response, reading a few properties and applying headers,
  /// status, redirect, file writing and buffering on write.
  /// </summary>
  internal sealed class ResponseVariables : VariableSource
  {
    public string Filter = "*";
    private RequestContext context = null;
    private HttpContextInfo httpContext = null;

    /// <summary>
    /// Keeps the RequestContext so writefile paths can be resolved against it, and so scoped copies
    /// share it.
    /// </summary>
    public ResponseVariables(RequestContext context)
    {
      this.context = context;
      this.httpContext = ContextFactory.Hc();
      this.b = ResponseVariables.Prefix;
    }

    public override VariableStore CreateScoped(string filter, bool flag)
    {
      ResponseVariables scoped = new ResponseVariables(this.context);
      scoped.Filter = filter;
      return scoped;
    }

    /// <summary>
    /// Only the exact keys "redirect" and "buffer" give values, whatever the prefix; matching is
    /// case-sensitive, and a missing context or other key yields null.
    /// </summary>
    public override string GetValue(string name, bool flag)
    {
      string prefix = "";
      string key = name;
      string value = null;
      int separator = name.IndexOf(":");
      if (separator != -1)
      {
        prefix = StringHelper.y(name, 0, separator).ToLower();
        key = StringHelper.cu(name, separator + 1);
      }
      if (key.Equals("redirect"))
      {
        if (this.httpContext != null)
          value = this.httpContext.H().F();
      }
      else if (key.Equals("buffer") && this.httpContext != null)
        value = this.httpContext.H().c().ToString();
      return value;
    }

    /// <summary>
    /// Returns the four fixed names; statusdescription and buffer can be written but are not in
    /// this list.
    /// </summary>
    public override ItemList ListKeys(string pattern, bool flag)
    {
      if (pattern == null)
        pattern = "*";
      ItemList keys = new ItemList();
      string[] ownKeys = new string[4]{ "writefile", "header", "redirect", "statuscode" };
      for (int index = 0; index < ownKeys.Length; ++index)
        keys.Add((object) ownKeys[index]);
      return keys;
    }

    /// <summary>
    /// Dispatches on the key after the first colon; a "header:" prefix sets a response header named
    /// by the key.
    /// </summary>
    public override void SetValue(string name, string value)
    {
      string prefix = "";
      string key = name;
      int separator = name.IndexOf(":");
      if (separator != -1)
      {
        prefix = StringHelper.y(name, 0, separator).ToLower();
        key = StringHelper.cu(name, separator + 1);
      }
      // The header branch is not part of the else chain below, so the key comparisons that follow
      // still run after a header is set.
      if (prefix.Equals("header"))
      {
        if (this.httpContext != null)
          this.httpContext.H().b(key, value);
      }
      // The value is parsed by DortaRo.GetAsLong and cast to int before being applied to the
      // response.
      if (key.Equals("statuscode"))
      {
        if (this.httpContext != null)
          this.httpContext.H().b((int) MelmeTro.DortaRo.GetAsLong(value));
      }
      else if (key.Equals("statusdescription"))
      {
        if (this.httpContext != null)
          this.httpContext.H().c(value);
      }
      else if (key.Equals("redirect"))
      {
        if (this.httpContext != null)
        {
          try
          {
            // An IOException during redirect becomes an RSBException tagged "_response.redirect".
            this.httpContext.H().H(value);
          }
          catch (IOException ex)
          {
            throw new RSBException("_response.redirect", "Could not redirect." + ExceptionHelper.cy(ex));
          }
        }
      }
      else if (key.Equals("writefile"))
      {
        if (this.httpContext != null)
        {
          // The value is first passed with the RequestContext through PathHelper.k, and the
          // resulting path is what the response receives.
          string path = PathHelper.k(this.context, value);
          try
          {
            this.httpContext.H().F(path);
          }
          catch (IOException ex)
          {
            throw new RSBException("_response.writefile", "Could not write the file to response." + ExceptionHelper.cy(ex));
          }
        }
      }
      else
      {
        // Keys not matched above return silently; "buffer" is parsed as a boolean by
        // DortaRo.GetAsBool.
        if (!key.Equals("buffer"))
          return;
        if (this.httpContext != null)
          this.httpContext.H().m(MelmeTro.DortaRo.GetAsBool(value));
      }
    }

    public static string Prefix = "_response";
  }

  /// <summary>
  /// Variable source over the HTTP session, stored under lowercased names, so "UserId" and "userid"
  /// address one entry.
  /// </summary>
  internal sealed class SessionVariables : VariableSource
  {
    public string Filter = "*";
    private HttpContextInfo httpContext = null;

    public SessionVariables()
    {
      this.httpContext = ContextFactory.Hc();
      this.b = SessionVariables.Prefix;
    }

    public override VariableStore CreateScoped(string filter, bool flag)
    {
      SessionVariables scoped = new SessionVariables();
      scoped.Filter = filter;
      return scoped;
    }

    public override string GetValue(string name, bool flag)
    {
      // Reads throw an RSBException when there is no HTTP context or no session, unlike ListKeys,
      // which just returns an empty list.
      if (this.httpContext == null || this.httpContext.F() == null)
        throw new RSBException("rsb:session", "An http session is not associated with the current request.");
      return this.httpContext.F().b(name.ToLower());
    }

    public override ItemList ListKeys(string pattern, bool flag)
    {
      if (pattern == null)
        pattern = "*";
      ItemList keys = new ItemList();
      if (this.httpContext != null && this.httpContext.F() != null)
      {
        // Names come back exactly as the session stores them and are filtered by both the caller's
        // pattern and Filter.
        string[] names = this.httpContext.F().b();
        for (int index = 0; index < names.Length; ++index)
        {
          if (NameMatcher.cu(names[index], pattern) && NameMatcher.cu(names[index], this.Filter))
            keys.Add((object) names[index]);
        }
      }
      return keys;
    }

    public override void SetValue(string name, string value)
    {
      if (this.httpContext == null || this.httpContext.F() == null)
        throw new RSBException("rsb:session", "An http session is not associated with the current request.");
      // Writes lowercase the name and throw, as reads do, when no session is present.
      this.httpContext.F().g(name.ToLower(), value);
    }

    public static string Prefix = "_session";
  }

  /// <summary>
  /// Variable source for profile values, backed by the "rsbProfile" operation run through the
  /// RequestContext and a local cache that LoadProfiles fills.
  /// </summary>
  internal sealed class ProfileVariables : VariableSource, IDynamicValues
  {
    public string Filter = "*";
    private RequestContext context = null;
    /// <summary>
    /// Cache of profile values keyed without the "profile:" prefix; GetValue and ListKeys read it
    /// after running the operation.
    /// </summary>
    private ProfileStore profiles = new ProfileStore();

    public ProfileVariables(RequestContext context)
    {
      this.context = context;
      this.b = ProfileVariables.Prefix;
    }

    public override VariableStore CreateScoped(string filter, bool flag)
    {
      ProfileVariables scoped = new ProfileVariables(this.context);
      scoped.Filter = filter;
      return scoped;
    }

    /// <summary>
    /// Runs "rsbProfile" with action=get, passing this source along, then returns the cached entry
    /// for the name unchanged in case; a name missing from the cache gives whatever profiles.cP
    /// returns for it.
    /// </summary>
    public override string GetValue(string name, bool flag)
    {
      VariableStore input = this.context.cT();
      input.SetValue("action", "get");
      VariableStore output = this.context.cT();
      VariableStore info = this.context.cT();
      this.context.b(ProfileVariables.ProfileOperation, input, this, output, info);
      return (string) this.profiles.cP(name);
    }

    /// <summary>
    /// A null value sends action=delete with "profile:name" set to an empty string; otherwise
    /// action=update with the value, e.g. SetValue("theme", "dark") sends profile:theme=dark.
    /// </summary>
    public override void SetValue(string name, string value)
    {
      VariableStore input = this.context.cT();
      if (value == null)
      {
        input.SetValue("action", "delete");
        input.SetValue("profile:" + name, "");
      }
      else
      {
        input.SetValue("action", "update");
        input.SetValue("profile:" + name, value);
      }
      VariableStore output = this.context.cT();
      VariableStore info = this.context.cT();
      this.context.b(ProfileVariables.ProfileOperation, input, this, output, info);
    }

    public override ItemList ListKeys(string pattern, bool flag)
    {
      ItemList keys = new ItemList();
      if (pattern == null)
        pattern = "*";
      // A Filter other than "*" replaces the caller's pattern, so both match checks below then use
      // Filter.
      if (!this.Filter.Equals("*"))
        pattern = this.Filter;
      // Any failure of the refresh is swallowed, and the listing falls back to whatever the cache
      // already holds.
      try
      {
        VariableStore input = this.context.cT();
        input.SetValue("action", "get");
        VariableStore output = this.context.cT();
        VariableStore info = this.context.cT();
        this.context.b(ProfileVariables.ProfileOperation, input, this, output, info);
      }
      catch (Exception)
      {
      }
      KeyEnumerator enumerator = this.profiles.cZ();
      while (enumerator.cJ())
      {
        string key = (string) enumerator.cr();
        if (NameMatcher.cu(key, pattern) && NameMatcher.cu(key, this.Filter))
          keys.Add((object) key);
      }
      // Keys come back sorted so listings do not depend on the cache's enumeration order.
      keys.Sort();
      return keys;
    }

    public void LoadProfiles(RequestContext request, VariableStore values)
    {
      // Clears the cache and copies every "profile:*" entry with the prefix cut off;
      // "profile:theme"="dark" is stored as key "theme" with value "dark".
      ItemList names = values.cq("profile:*");
      this.profiles.Clear();
      for (int index = 0; index < names.cr(); ++index)
      {
        string attribute = (string) names.cx(index);
        string value = values.cx(attribute);
        string key = StringHelper.cu(attribute, "profile:".Length);
        this.profiles.cV(key, (object) value);
      }
    }

    /// <summary>
    /// Prefix is shared with RequestContext.P rather than a literal, so the two always agree.
    /// </summary>
    public static string Prefix = RequestContext.P;
    private static string ProfileOperation = "rsbProfile";
  }

  /// <summary>
  /// Variable source that forwards "info" and "error" writes to the request's logger and remembers
  /// the last message of each.
  /// </summary>
  internal sealed class LogVariables : VariableSource
  {
    /// <summary>
    /// Resolved lazily from requestContext.aut on the first write, since it may not be set when
    /// this source is built.
    /// </summary>
    internal LogWriter logger = null;
    internal RequestContext requestContext = null;
    /// <summary>
    /// Last message written under each level, returned by GetValue; both start empty.
    /// </summary>
    internal string infoMessage = "";
    internal string errorMessage = "";

    public LogVariables(RequestContext context)
    {
      this.b = LogVariables.Prefix;
      this.requestContext = context;
    }

    /// <summary>
    /// Returns this same instance, so every scope shares the stored messages and logger, and filter
    /// and flag are not applied.
    /// </summary>
    public override VariableStore CreateScoped(string filter, bool flag)
    {
      return this;
    }

    public override string GetValue(string name, bool flag)
    {
      // Name matching is case-insensitive; names other than info and error read as null.
      if (name.ToLower().Equals("info"))
        return this.infoMessage;
      return name.ToLower().Equals("error") ? this.errorMessage : null;
    }

    public override void SetValue(string name, string value)
    {
      if (this.logger == null)
        this.logger = this.requestContext.aut;
      // With no logger available the write is dropped before the message is stored, so GetValue
      // keeps returning the earlier text.
      if (this.logger == null)
        return;
      if (name.ToLower().Equals("info"))
      {
        this.infoMessage = value;
        // Each write goes to the logger with requestContext.auh.b and the level string "info" or
        // "error".
        this.logger.l(this.requestContext.auh.b, "info", value);
      }
      else
      {
        // Names other than info and error are ignored without error.
        if (!name.ToLower().Equals("error"))
          return;
        this.errorMessage = value;
        this.logger.l(this.requestContext.auh.b, "error", value);
      }
    }

    public override ItemList ListKeys(string pattern, bool flag)
    {
      ItemList keys = new ItemList();
      keys.Add((object) "error");
      keys.Add((object) "info");
      return keys;
    }

    public static string Prefix = "_log";
  }

  /// <summary>
  /// Variable source that renders stored variable sets as text and allows changing one setting of
  /// the request.
  /// </summary>
  internal sealed class ContextVariables : VariableSource
  {
    public string Filter = "*";
    private RequestContext context = null;

    public ContextVariables(RequestContext context)
    {
      this.context = context;
      this.b = ContextVariables.Prefix;
    }

    public override VariableStore CreateScoped(string filter, bool flag)
    {
      ContextVariables scoped = new ContextVariables(this.context);
      scoped.Filter = filter;
      return scoped;
    }

    /// <summary>
    /// The name must contain "settings:"; the text after that length is lowercased, so
    /// "settings:OutputFormat" gives "outputformat".
    /// </summary>
    public override void SetValue(string name, string value)
    {
      if (name.IndexOf("settings:") == -1)
        throw new RSBException("rsb:context", "You can only change the settings using the context object.");
      string setting = StringHelper.cu(name, "settings:".Length).ToLower();
      // outputformat is the only setting accepted; its value is written to context.auh.H, and any
      // other setting throws.
      if (setting.Equals("outputformat"))
        this.context.auh.H = value;
      else
        throw new RSBException("rsb:context", "Invalid setting " + name);
    }

    /// <summary>
    /// Serializes the store returned by context.cE(name) as sorted comma-separated pairs; single
    /// values appear as key=value, repeated ones as key#n=value.
    /// </summary>
    public override string GetValue(string name, bool flag)
    {
      // Asking for the prefix itself returns the literal "CONTEXT" instead of a serialization.
      if (name.Equals(ContextVariables.Prefix))
        return "CONTEXT";
      string result = "";
      VariableStore store = this.context.cE(name);
      if (store != null)
      {
        ItemList keys = store.cq("*");
        keys.Sort();
        for (int keyIndex = 0; keyIndex < keys.cr(); ++keyIndex)
        {
          if (keyIndex != 0)
            result += ",";
          string key = (string) keys.cy(keyIndex);
          int count = store.cy(key);
          // A store with a=1 and b holding x then y gives "a=1,b#1=x,b#2=y"; null values print as
          // empty text.
          if (count <= 1)
          {
            string value = store.cx(key);
            if (value == null)
              value = "";
            result = result + key + "=" + value;
          }
          else
          {
            // Positions are 1-based when passed to store.cE(key, position), and the comma before
            // each later position keeps the list flat.
            for (int position = 1; position <= count; ++position)
            {
              if (position != 1)
                result += ",";
              string value = store.cE(key, position);
              if (value == null)
                value = "";
              result = result + key + "#" + position + "=" + value;
            }
          }
        }
      }
      // A name with no store returns an empty string, not null.
      return result;
    }

    public override ItemList ListKeys(string pattern, bool flag)
    {
      if (pattern == null)
        pattern = "*";
      ItemList keys = new ItemList();
      // Names come from the keys of context.Hb(), filtered by pattern and Filter, then sorted.
      KeyEnumerator enumerator = this.context.Hb().cZ();
      while (enumerator.cJ())
      {
        string key = (string) enumerator.cr();
        if (NameMatcher.cu(key, pattern) && NameMatcher.cu(key, this.Filter))
          keys.Add((object) key);
      }
      keys.Sort();
      return keys;
    }

    public static string Prefix = "_context";
  }

  /// <summary>
  /// Variable source exposing the current script's path, shortened against the application root
  /// when an HTTP context exists.
  /// </summary>
  internal sealed class ScriptVariables : VariableSource
  {
    public string Filter = "*";
    private RequestContext context = null;

    public ScriptVariables(RequestContext context)
    {
      this.context = context;
      this.b = ScriptVariables.Prefix;
    }

    public override VariableStore CreateScoped(string filter, bool flag)
    {
      ScriptVariables scoped = new ScriptVariables(this.context);
      scoped.Filter = filter;
      return scoped;
    }

    /// <summary>
    /// Only the exact name "script" gives a value; any other name returns null after the handler
    /// has still been fetched.
    /// </summary>
    public override string GetValue(string name, bool flag)
    {
      string result = null;
      // The current handler is taken from context.auh.aje.Hb() and cast to PageHandler, so another
      // handler type raises an InvalidCastException.
      PageHandler handler = (PageHandler) this.context.auh.aje.Hb();
      if (name.Equals("script"))
      {
        // Both paths pass through PathHelper.cG before being compared, so their forms match.
        string scriptPath = PathHelper.cG(PathHelper.D(handler.cT()));
        HttpContextInfo httpContext = ContextFactory.Hc();
        result = scriptPath;
        if (httpContext != null)
        {
          string rootPath = PathHelper.cG(this.context.auh.o);
          // With the script path "/site/app/page.rsb" and the root "/site/", the root occurs in it
          // and is shorter, giving "~/app/page.rsb"; otherwise the full path is returned.
          if (scriptPath.IndexOf(rootPath) != -1 && rootPath.Length < scriptPath.Length)
            result = "~/" + StringHelper.cu(scriptPath, rootPath.Length);
        }
      }
      return result;
    }

    /// <summary>
    /// Lists the single fixed name "script" without applying pattern or Filter.
    /// </summary>
    public override ItemList ListKeys(string pattern, bool flag)
    {
      ItemList keys = new ItemList();
      string[] ownKeys = new string[1]{ "script" };
      for (int index = 0; index < ownKeys.Length; ++index)
        keys.Add((object) ownKeys[index]);
      return keys;
    }

    public static string Prefix = "_rsb";
  }

  /// <summary>
  /// Template element for rsb:else whose children render in place of the parent's main body.
  /// </summary>
  internal sealed class ElseElement : IElement
  {
    private ElementNode node;

    public ElseElement(ElementNode node)
    {
      this.node = node;
      // The parent node is passed to ElementValidator.cG, then its element must be an IfElement,
      // ForElement, CallOperation or TemplateElement.
      ElementValidator.cG(this.node.Hm());
      if (!(this.node.Hm().cqg is IfElement) && !(this.node.Hm().cqg is ForElement) && (!(this.node.Hm().cqg is CallOperation) && !(this.node.Hm().cqg is TemplateElement)))
        throw new TemplateException("rsb:else", "rsb:else can not be used here.", this.node);
      // Any attribute on the node is rejected with a TemplateException.
      if (node.cpw != null && node.cpw.cr() != 0)
        throw new TemplateException("rsb:else", "rsb:else should not have any attributes.", this.node);
    }

    /// <summary>
    /// Calls context.cJ() and passes the node's cqd to context.Hb before rendering each child
    /// element in order, skipping children whose element is null.
    /// </summary>
    public void Render(RequestContext context)
    {
      context.cJ();
      context.Hb(this.node.cqd);
      KeyEnumerator enumerator = this.node.HP().cZ();
      while (enumerator.cJ())
      {
        IElement element = (IElement) ((ElementNode) enumerator.cr()).cqg;
        if (element != null)
          element.Render(context);
      }
    }

    /// <summary>
    /// Concatenates the text of the child elements in order, skipping nulls, without touching any
    /// context.
    /// </summary>
    public string GetText()
    {
      string text = "";
      KeyEnumerator enumerator = this.node.HP().cZ();
      while (enumerator.cJ())
      {
        IElement element = (IElement) ((ElementNode) enumerator.cr()).cqg;
        if (element != null)
          text += element.GetText();
      }
      return text;
    }
  }

  /// <summary>
  /// Evaluates a reference in a template, optionally through a named formatter with arguments, and
  /// turns every failure into a TemplateException that quotes the expression.
  /// </summary>
  internal sealed class FormatterSpec
  {
    /// <summary>
    /// Static defaults shared by all instances, used whenever formatterName is null.
    /// </summary>
    private static RSBFormatter defaultFormatter = new ValueFormatter();
    private static GalveMexFormatter defaultFeedFormatter = new FeedFormatter();
    private static RSBItemFormatter defaultItemFormatter = new ItemFormatter();
    private ItemList parameters = null;
    /// <summary>
    /// Argument values are refilled from parameters on every evaluation and read straight after by
    /// the formatter call.
    /// </summary>
    private string[] parameterValues = null;
    private string formatterName = null;
    private ElementNode node = null;
    private string expression = "";

    /// <summary>
    /// Builds a spec without a formatter name, so the defaults and no arguments are used.
    /// </summary>
    public FormatterSpec(ElementNode node, string expression)
    {
      this.node = node;
      this.expression = expression;
    }

    public FormatterSpec(string name, ItemList parameters, string expression, ElementNode node)
    {
      // A named spec needs a non-empty name; null or "" throws at construction instead of at
      // render time.
      if (name == null || name.Length <= 0)
        throw new TemplateException("rsb:format", "Malformed formatter, null formatter.", node);
      this.node = node;
      this.formatterName = name;
      this.parameters = parameters;
      this.expression = expression;
    }

    /// <summary>
    /// Evaluates each argument against the context into parameterValues; with no parameters the
    /// array keeps its earlier value.
    /// </summary>
    private void EvaluateParameters(RequestContext context)
    {
      if (this.parameters == null)
        return;
      this.parameterValues = new string[this.parameters.cr()];
      for (int index = 0; index < this.parameters.cr(); ++index)
        this.parameterValues[index] = ((IFormatterArgument) this.parameters.cx(index)).cP(context);
    }

    /// <summary>
    /// Picks the path by kind: 2 formats one attribute, 3 the whole item, 4 the feed found under
    /// the attribute; other kinds return "".
    /// </summary>
    public string Evaluate(RequestContext context, VariableStore values, bool flag, string attribute, int kind)
    {
      string result;
      try
      {
        string text = "";
        this.EvaluateParameters(context);
        if (kind == 2)
        {
          FormatTarget target = PathHelper.cH(attribute);
          // Attribute names that PathHelper.cH cannot parse throw a TemplateException naming the
          // attribute.
          if (target != null)
          {
            if (target.aiz)
            {
              RSBItemFormatter itemFormatter = this.formatterName == null ? FormatterSpec.defaultItemFormatter : context.cw(this.formatterName);
              // When flag is set and both target parts are "*" (F may also be null) the values
              // store is passed as is; otherwise a scoped copy via CreateScoped(attribute, flag).
              VariableStore item = flag && (target.F == null || target.F.Equals("*")) && target.H.Equals("*") ? values : values.CreateScoped(attribute, flag);
              text = itemFormatter.FormatItem(new ItemWrapper(item), this.parameterValues);
            }
            else
            {
              RSBFormatter formatter = this.formatterName == null ? FormatterSpec.defaultFormatter : context.cx(this.formatterName);
              // The lookup key is target.H alone when target.F is null, else "F:H" joined with a
              // colon.
              string key = target.F == null ? target.H : target.F + ":" + target.H;
              ItemList list = values.cP(key, flag);
              string[] arguments;
              // When aiy is false every value is passed, and a missing list becomes one null
              // argument so the formatter is still called.
              if (!target.aiy)
              {
                if (list == null)
                {
                  arguments = new string[1]{ null };
                }
                else
                {
                  arguments = new string[list.cr()];
                  for (int index = 0; index < list.cr(); ++index)
                    arguments[index] = (string) list.cx(index);
                }
              }
              else
              {
                // When aiy is set a single value is chosen: with three values and target.b of 2
                // the argument is the second value (index 1); a list shorter than target.b gives
                // null.
                if (list == null || list.cr() < target.b)
                {
                  arguments = new string[1]{ null };
                }
                else
                {
                  arguments = new string[1];
                  // target.b of -1 passes the count instead, e.g. "3", and is rejected if aiw is
                  // also set.
                  if (target.b == -1)
                  {
                    if (target.aiw != null)
                      throw new TemplateException("rsb:format", "Invalid array suffix " + target.aiw, this.node);
                    arguments[0] = list.cr() + "";
                  }
                  else
                    arguments[0] = (string) list.cx(target.b - 1);
                }
              }
              text = formatter.Format(arguments, this.parameterValues);
            }
          }
          else
            throw new TemplateException("rsb:format", "Attempt to reference the value of an attribute using an invalid name " + attribute, this.node);
        }
        else if (kind == 3)
        {
          RSBItemFormatter itemFormatter = this.formatterName == null ? FormatterSpec.defaultItemFormatter : context.cw(this.formatterName);
          text = itemFormatter.FormatItem(new ItemWrapper(values), this.parameterValues);
        }
        else if (kind == 4)
        {
          // The attribute's value is the key into context.auf; the first entry of the resulting
          // list goes to FeedStart with the arguments, later entries to FormatItem, and FeedEnd
          // closes the text.
          GalveMexFormatter feedFormatter = this.formatterName == null ? FormatterSpec.defaultFeedFormatter : context.cl(this.formatterName);
          ItemList feed = (ItemList) context.auf.cP(values.cx(attribute));
          // A missing or empty feed list throws, so FeedStart always receives an entry.
          if (feed == null || feed.cr() == 0)
            throw new TemplateException("rsb:format", "No feed url found in :" + attribute, this.node);
          text = feedFormatter.FeedStart(new ItemWrapper((VariableStore) feed.cx(0)), this.parameterValues);
          for (int index = 1; index < feed.cr(); ++index)
            text += feedFormatter.FormatItem(new ItemWrapper((VariableStore) feed.cx(index)));
          text += feedFormatter.FeedEnd();
        }
        result = text;
      }
      catch (Exception ex)
      {
        // Builds a label such as [ title | upper("x") ] from the attribute, formatter name and
        // re-evaluated arguments; without a name it reads [ title ].
        bool closed = false;
        string description = "[ " + attribute;
        if (this.formatterName == null)
        {
          description += " ]";
          closed = true;
        }
        else
          description = description + " | " + this.formatterName;
        string argumentText = "";
        if (this.parameters != null)
        {
          argumentText += "(";
          for (int index = 0; index < this.parameters.cr(); ++index)
          {
            argumentText = index != 0 ? argumentText + ", \"" : argumentText + "\"";
            try
            {
              argumentText += ((IFormatterArgument) this.parameters.cx(index)).cP(context);
            }
            catch (Exception)
            {
              // An argument that fails again is marked in place between FAILED arrows, so one bad
              // argument does not hide the others.
              argumentText = argumentText + " FAILED -> " + ((IFormatterArgument) this.parameters.cx(index)).ToString() + " <- FAILED ";
            }
            argumentText += "\"";
          }
          argumentText += ")";
        }
        description += argumentText;
        if (!closed)
          description += " ]";
        throw new TemplateException("rsb:format", "Formatter " + description + " failed in the evaluation of " + this.expression.Trim() + ". The error was:\n" + ExceptionHelper.cy(ex), this.node);
      }
      return result;
    }

    /// <summary>
    /// Formats a single given value with the named formatter and the evaluated arguments.
    /// </summary>
    public string EvaluateValue(RequestContext context, string value)
    {
      try
      {
        this.EvaluateParameters(context);
        return context.cx(this.formatterName).Format(new string[1]
        {
          value
        }, this.parameterValues);
      }
      catch (Exception ex)
      {
        // A null name is replaced by "[] - ValueOf" for the message, and the assignment stays on
        // the instance for later calls.
        if (this.formatterName == null)
          this.formatterName = "[] - ValueOf";
        string parameterText = "";
        if (this.parameters != null)
        {
          for (int index = 0; index < this.parameters.cr(); ++index)
          {
            try
            {
              parameterText += "\n";
              parameterText += ((IFormatterArgument) this.parameters.cx(index)).cP(context);
            }
            catch (Exception)
            {
              parameterText = parameterText + "Unable to evaluate: " + ((IFormatterArgument) this.parameters.cx(index)).ToString();
            }
          }
        }
        // The error text adds the value and every argument, each on its own line, or an "Unable to
        // evaluate" note when that argument throws.
        throw new TemplateException("rsb:format", "Formatter " + this.formatterName + " failed in the evaluation of " + this.expression.Trim() + ". The error was:\n" + ExceptionHelper.cy(ex) + "\nValue: " + value + "\nParameters: " + parameterText, this.node);
      }
    }
  }
}
