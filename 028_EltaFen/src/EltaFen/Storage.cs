/*
 * Implements a render keyword that loads a template script, gives it a child context and routes
 * what it writes. It also holds two helpers that copy request parameters into feed items.
 * RenderKeyword is configured either from a config node's attributes or from constructor
 * arguments, and both paths fill the same fields and shared state. Render calls RenderTemplate,
 * which loads the script through LoadScript, rejects circular renders, picks a writer (file,
 * memory buffer or parent scope) and wires input and output items. It then hands the child context
 * to the script and delivers buffered bytes, with errors passing through HandleCatch and
 * RunFinally. ScriptInputKeyword and ODataLinkWriter fill the _input item or the output item from
 * channel parameters and session headers.
 */
using System;
using System.IO;
using MelmeTro;
using MelmeTro.BeldeVio;

namespace EltaFen
{
 /// <summary>
 /// A render keyword instance is reused for every render of its node, so anything stored in its
 /// fields, such as the pending error in state, lives across renders.
 /// </summary>
 internal sealed class RenderKeyword : ExecutableNode, IExecutable, FeedBase
 {
  /// <summary>
  /// At least one of template and templateData is set after construction from a node. When both are
  /// set, LoadScript uses templateData and ignores template.
  /// </summary>
  private Formatter template = null;
  private Formatter templateData = null;
  private Formatter input = null;
  private Formatter output = null;
  private Formatter target = null;
  /// <summary>
  /// Set by AddChild. Only one finally block is accepted per keyword.
  /// </summary>
  internal FinallyElement finallyBlock = null;
  private string childError = null;
  /// <summary>
  /// The same FeedData instance is passed to ValueConverter.P while resolving the template path and
  /// is handed to the child's _input item on every render.
  /// </summary>
  private FeedData inputItem = new FeedData("rsb:render input item");
  /// <summary>
  /// True only after the argument constructor runs. It makes LoadScript try context.GetRenderer
  /// before parsing the template file.
  /// </summary>
  private bool compiled = false;
  /// <summary>
  /// Shared render settings: context holds the saveas formatter, isValid the runlocal flag, label
  /// the onerror text, options and source the catch and finally delegates, children the catch
  /// keywords, and error an exception waiting to be rethrown.
  /// </summary>
  private ConfigAttribute.AttributeState state = new ConfigAttribute.AttributeState();
  /// <summary>
  /// Reads each attribute of the node and compares names without regard to case. Any attribute not
  /// listed throws at once with the node's location.
  /// </summary>
  public RenderKeyword(ConfigNode node) {
      state = new ConfigAttribute.AttributeState();
      state.context = default(Formatter);
      state.error = default(MelmeTro.RSBException);
      state.isValid = true;
      state.options = default(ExceptionFilter);
      state.source = default(Handler);
      state.owner = null;
      state.summary = null;
      state.label = null;
      state.children = new ObjectList();
   this.state.owner = node;
   ListCursor cursor = this.state.owner.bindings.i() as ListCursor;
   while (cursor.HasNext()) {
    Cookie attribute = (Cookie) cursor.Next();
    string name = (string) attribute.GetName();
    string value = (string) attribute.GetValue();
    // This must be tested before the later "template" prefix test, or templatedata would be taken
    // as a template path.
    if (ByteConverter.EqualsIgnoreCase(name, "templatedata")) {
     templateData = new Formatter(value, this.state.owner);
    } else if (ByteConverter.EqualsIgnoreCase(name, "in") || ByteConverter.EqualsIgnoreCase(name, "input")) {
     input = new Formatter(value, this.state.owner);
    } else if (ByteConverter.EqualsIgnoreCase(name, "out") || ByteConverter.EqualsIgnoreCase(name, "output")) {
     output = new Formatter(value, this.state.owner);
    } else if (ByteConverter.EqualsIgnoreCase(name, "to")) {
     target = new Formatter(value, this.state.owner);
    } else if (ByteConverter.EqualsIgnoreCase(name, "saveas")) {
     this.state.context = new Formatter(value, this.state.owner);
    } else if (CertificateCodec2.StartsWithText<string, string>(name, "runlocal", 753, 767)) {
     this.state.isValid = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 916, 937), "true", 891, 769) || S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 633, 580), "1", 759, 653);
    } else if (ByteConverter.EqualsIgnoreCase(name, "onerror")) {
     this.state.label = value;
    } else if (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(name, 931, 926), "template", 444, 434)) {
     this.template = new Formatter(value, this.state.owner);
    } else {
     throw new LocatedRsbException("rsb:render", "Unknown keyword parameter " + name + ".", this.state.owner);
    }
   }
   // A keyword with neither a template path nor inline template text cannot render, so
   // construction fails here.
   if ((this.template == null) && (templateData == null)) {
    throw new LocatedRsbException("rsb:render", "The parameter template must be specified.", this.state.owner);
   }
   if (this.childError != null) {
    throw new LocatedRsbException("rsb:render", this.childError, this.state.owner);
   }
  }

  /// <summary>
  /// Records the owner node's line number on the context before rendering. This uses state.owner,
  /// which only the node constructor sets.
  /// </summary>
  public void Render(BusContext context) {
   context.NotifyListener();
   context.SetLevel(state.owner.lineNumber);
   RenderTemplate(this, context);
  }

  /// <summary>
  /// Static, so the keyword is passed in explicitly. The outer try/finally closes any stream opened
  /// below and ignores an IOException raised while closing it.
  /// </summary>
  public static void RenderTemplate(RenderKeyword keyword, BusContext context) {
   object stream = null;
   try {
    CompiledScript fw = keyword.LoadScript(context);
    object scriptName = null;
    if ((fw.qT() != null) && (!ValueConverter.b(fw.qT().G()))) {
     scriptName = ValueConverter.bA(ValueConverter.bO(fw.qT().G()));
    }
    // Options is shared with child contexts, so this list spans nested renders. If any entry
    // yields the same value as the script being loaded, the render stops with the
    // circular-reference error.
    for (int i = 0; i < context.Options.I.Q(); i++) {
     object entry = null;
     if (context.Options.I.d(i) is CompiledScript) {
      entry = ((CompiledScript) context.Options.I.d(i)).qT();
     } else {
      entry = ((TemplateResult) context.Options.I.d(i));
     }
     string entryName = (string) ValueConverter.bA(ValueConverter.bO(((TemplateResult) entry).G()));
     if (S3FileService.S3Location.StringEquals<string, string> ((string) entryName, (string) scriptName, 649, 755)) {
      throw new LocatedRsbException("rsb:render", "Unable to render template because scripts " + "circular references.", keyword.state.owner);
     }
    }
    object child = null;
    // Chooses the child's writer. A saveas path opens an ArchiveWriter. A target, or an onerror of
    // "clear" in any case, uses an in-memory buffer. Otherwise the child writes straight to the
    // parent's scope value.
    if (keyword.state.context != null) {
     string savePath = (string) ValueConverter.W(context, ((string) context.PathStack.m()), keyword.state.context.EvaluateRuntime(context));
     try {
      stream = new ArchiveWriter(savePath);
     } catch (FileNotFoundException x) {
      // A save path whose file cannot be opened is reported as a located render error instead of a
      // raw FileNotFoundException.
      throw new LocatedRsbException("rsb:render", "Unable to render template because: " + ErrorText.l<System.Exception>(x, 'ʳ', 700) + ".", keyword.state.owner);
     }
     child = context.CreateChild(keyword, null, ((StreamAdapter2) stream));
    } else if ((keyword.target != null) || ((keyword.state.label != null) && S3FileService.S3Location.StringEquals<string, string> (ObjectStack.ToLowerText<string>(keyword.state.label, 298, 279), "clear", 188, 198))) {
     stream = new StreamBuffer();
     child = context.CreateChild(keyword, null, ((StreamAdapter2) stream));
    } else {
     child = context.CreateChild(keyword, null, context.GetScopeValue());
    }
    ((BusContext) child).Options = context.Options;
    ((BusContext) child).Registry = context.Registry;
    // The child's _input item receives the keyword's inputItem, then each item named by the input
    // attribute.
    object inputFeed = ((BusContext) child).GetOrAddItem("_input");
    ((FeedData) inputFeed).qg(keyword.inputItem);
    if (keyword.input != null) {
     // The input attribute is evaluated and lowercased. Each resulting name must already exist in
     // the parent context, or the render stops and names the missing item.
     ObjectList splitArr = (ObjectList) ValueConverter.di(ObjectStack.ToLowerText<string>(keyword.input.EvaluateRuntime(context), 88, 101), null);
     for (int i = 0; i < splitArr.t(); i++) {
      object item = context.TryFindItem((string) splitArr.v(i));
      if (item == null) {
       throw new LocatedRsbException("rsb:render", "Item " + ((string) splitArr.v(i)) + " used as an input item does not exist.", keyword.state.owner);
      }
      ((FeedData) inputFeed).qg(((FeedData) item));
     }
    }
    if (keyword.output != null) {
     // Output items are ensured in the parent, and the same FeedData objects are placed in the
     // child's Items. Whatever the child writes to them is therefore seen by the parent.
     ObjectList outputNames = (ObjectList) ValueConverter.di(ObjectStack.ToLowerText<string>(keyword.output.EvaluateRuntime(context), 832, 893), null);
     for (int i = 0; i < outputNames.t(); i++) {
      object Cur = context.EnsureItem((string) outputNames.v(i));
      ((BusContext) child).Items.p(((FeedData) Cur).g, ((FeedData) Cur));
     }
    }
    // Paired with the Options.I.t() call in the finally block, so that call runs whether the
    // script succeeds or fails.
    context.Options.I.W(fw.qT());
    try {
     try {
      // A BreakException2 thrown here ends the render quietly and skips buffered delivery. An
      // RSBException goes to HandleCatch. With onerror="clear", output from a failed run is
      // dropped, because the buffer is only forwarded after this call returns.
      fw.qP(((BusContext) child));
      // Only buffered output needs forwarding, because a file or the parent scope has already
      // received the bytes.
      if (((StreamAdapter2) stream) is StreamBuffer) {
       object marr = ((StreamBuffer) ((StreamAdapter2) stream)).ToArray();
       try {
        // An empty buffer writes nothing, so a target attribute is left unset when the template
        // produced no output.
        if (((byte[]) marr) != null && ((byte[]) marr).Length > 0) {
         if (keyword.target == null) {
          context.GetScopeValue().Write(((byte[]) marr));
         } else {
          object targetName = keyword.target.EvaluateRuntime(context);
          // Splits the target at its first dot. "feed.body" ensures item "feed" and sets attribute
          // "body". "body" has no dot, so it uses the PopScope item. ".body" has its dot at index
          // 0, which is not above zero, so it also uses the PopScope item and keeps the name
          // ".body".
          int iDot = ItemFilter.IndexOfChar<string> ((string) targetName, '.', 162, 168);
          object targetFeed = null;
          if (iDot > 0) {
           targetFeed = context.EnsureItem(ByteConverter.SubstringRange(((string) targetName), 0, iDot));
           targetName = ByteConverter.SubstringFrom(((string) targetName), iDot + 1);
          } else {
           targetFeed = context.PopScope();
          }
          ((FeedData) targetFeed).yO(((string) targetName), CertificateCodec.DecodeTrimmedTerminator(((byte[]) marr)));
         }
        }
       } catch (Exception ex) {
        // Any failure while delivering the buffered bytes is rewrapped with the node's location.
        throw new LocatedRsbException("rsb:render", ArchiveException.k(ex), keyword.state.owner);
       }
      }
     } catch (BreakException2) {
     } catch (MelmeTro.RSBException ex) {
      // A catch that throws replaces the original error with its own. An unhandled error is stored
      // in state.error, so the finally step can run before it propagates.
      bool wasHandled = false;
      try {
       wasHandled = keyword.HandleCatch(ex, context);
      } catch (MelmeTro.RSBException excep) {
       keyword.state.error = excep;
       wasHandled = true;
      }
      if (!wasHandled) {
       keyword.state.error = ex;
      }
     }
    } finally {
     // Runs even when the script failed. RunFinally is then called, and any stored error is
     // rethrown only after it returns.
     context.Options.I.t();
     try {
      keyword.RunFinally(context);
     } finally {
      if (keyword.state.error != null) {
       MelmeTro.RSBException exEx = keyword.state.error;
       // The stored error is cleared before the throw, so this shared keyword instance does not
       // rethrow it on its next render.
       keyword.state.error = null;
       throw exEx;
      }
     }
    }
   } finally {
    if (((StreamAdapter2) stream) != null) {
     try {
      ((StreamAdapter2) stream).Close();
     } catch (IOException) {
     }
    }
   }
  }

  /// <summary>
  /// A finally delegate from the argument constructor takes precedence over a finally child
  /// element. If neither is set, nothing runs.
  /// </summary>
  protected internal void RunFinally(BusContext context) {
   if (state.source != null) {
    state.source(context);
   } else if (this.finallyBlock != null) {
    this.finallyBlock.Execute(context);
   }
  }

  /// <summary>
  /// With a catch delegate, its result decides. Otherwise each catch child, in the order added,
  /// gets the error and runs, and the first one that reports it caught ends the search. With no
  /// catch children the result is false and the error is rethrown later.
  /// </summary>
  protected internal bool HandleCatch(MelmeTro.RSBException error, BusContext context) {
   if (state.options != null) {
    return state.options(error, context);
   } else {
    for (int i = 0; i < state.children.t(); i++) {
     CatchKeyWord er = (CatchKeyWord) state.children.v(i);
     er.SetError(error);
     er.Execute(context);
     if (er.IsCaught()) {
      return true;
     }
    }
    return false;
   }
  }

  /// <summary>
  /// Inline template text is parsed against the current working directory. Otherwise the template
  /// path decides between RichTemplate and a script template.
  /// </summary>
  private CompiledScript LoadScript(BusContext context) {
   object script = null;
   if (templateData != null) {
    object tr_equal = templateData.EvaluateRuntime(context);
    script = new ScriptXmlHandler((string) null);
    ((ScriptXmlHandler) ((CompiledScript) script)).ParseScriptText(((string) context.PathStack.m()), null, ((string) tr_equal), null, null);
   } else {
    object templatePath = this.template.EvaluateRuntime(context);
    bool tmpFileForVBFourEQ = false;
    if (CertificateCodec2.StartsWithText<string, string> ((string) templatePath, "template://", 845, 835)) {
     tmpFileForVBFourEQ = true;
     templatePath = ByteConverter.SubstringFrom(((string) templatePath), ConnectionBase.MeasureLength<string> ("template://", 303, 'Ļ'));
    }
    string[] resPath = new string[2];
    ValueConverter.P(((string) templatePath), inputItem, resPath);
    if ((!tmpFileForVBFourEQ) && (resPath[0] != null) && (Matcher.R<string, string> (resPath[0], ".xlsx", 213, 224))) {
     tmpFileForVBFourEQ = true;
    }
    object p = ((string) context.PathStack.m());
    object file = ValueConverter.W(context, ((string) p), ((string[]) resPath)[0]);
    // When runlocal is false, the working directory passed on becomes ValueConverter.bb of the
    // resolved file instead of the current PathStack value.
    if (!state.isValid) {
     p = ValueConverter.bb(((string) file));
    }
    if (tmpFileForVBFourEQ) {
     script = new RichTemplate(((string[]) resPath)[0], ((string) p));
     ((RichTemplate) ((CompiledScript) script)).Render();
    } else {
     // Only argument-constructed keywords try a registered renderer, built from the class path and
     // class name of the resolved path. An RSBException leaves script null, so the file is parsed
     // instead.
     if (compiled) {
      try {
       script = context.GetRenderer(((string) CodeWriter.ToClassPath(((string[]) resPath)[0]) + "." + CodeWriter.GetClassName(((string[]) resPath)[0])));
       FileExecutor.InitializeFile(context, ((CompiledScript) script), ((string) p), ((string[]) resPath)[0]);
      } catch (MelmeTro.RSBException) {}
     }
     if (((CompiledScript) script) == null) {
      script = new ScriptXmlHandler(((string) file), ((string) p));
      ((ScriptXmlHandler) ((CompiledScript) script)).ParseScriptFile();
     }
    }

   }
   CompiledScript fw = ((CompiledScript) script);
   return fw;
  }

  /// <summary>
  /// Catch children are detached from the owner node and kept in state.children. A second finally
  /// child throws. Any other child records childError instead of throwing.
  /// </summary>
  public void AddChild(ConfigNode node) {
   if (node.tag is CatchKeyWord) {
    state.owner.RemoveChild(node);
    state.children.c(node.tag);
   } else if (node.tag is FinallyElement) {
    if (finallyBlock == null) {
     this.finallyBlock = (FinallyElement) node.tag;
    } else {
     throw new LocatedRsbException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", this.state.owner);
    }
    state.owner.RemoveChild(node);
   } else {
    this.childError = "Only rsb:catch or rsb:finally may be used within rsb:render.";
   }
  }

  public void ProcessInput(BusContext context, FeedData sender) {
  }

  /// <summary>
  /// Used by generated code. Null texts leave their formatters unset, the formatters have no owner
  /// node, and compiled is set so LoadScript tries registered renderers first.
  /// </summary>
  public RenderKeyword(string templateText, string templateDataText, string inputText, string outputText, string targetText, string saveAsText, string onError, bool runLocal, string summary, ExceptionFilter catchHandler, Handler finallyHandler) {
      state = new ConfigAttribute.AttributeState();
      state.context = default(Formatter);
      state.error = default(MelmeTro.RSBException);
      state.options = default(ExceptionFilter);
      state.source = default(Handler);
      state.isValid = true;
      state.owner = null;
      state.summary = null;
      state.label = null;
      state.children = new ObjectList();
   state.options = catchHandler;
   state.source = finallyHandler;

   compiled = true;
   if (templateText != null) {
    this.template = new Formatter(templateText, (ConfigNode) null);
   }
   if (templateDataText != null) {
    this.templateData = new Formatter(templateDataText, (ConfigNode) null);
   }
   if (inputText != null) {
    this.input = new Formatter(inputText, (ConfigNode) null);
   }
   if (outputText != null) {
    this.output = new Formatter(outputText, (ConfigNode) null);
   }
   if (targetText != null) {
    this.target = new Formatter(targetText, (ConfigNode) null);
   }
   if (saveAsText != null) {
    this.state.context = new Formatter(saveAsText, (ConfigNode) null);
   }
   state.label = onError;
   state.isValid = runLocal;
   state.summary = summary;
  }

  public void EmitScript(CodeWriter writer) {
   if (state.owner != null) {
    writer.WriteLocationComment(state.owner).NewLine();
   }
   writer.Write("RSBRenderKeyWord.Exec(").WriteCall("RSBRenderKeyWord", new object[] { template, templateData, input, output, target, state.context, state.label, state.isValid, "getWorkingDirectory()" });

   if ((finallyBlock != null) || (state.children.t() > 0)) {
    writer.Backtrack(1).Write("/*@*/) {/*@*/").NewLine().Indent();
    if (state.children.t() > 0) {
     // The generated method starts caughtEx as false, lets each catch keyword emit its own test,
     // then returns caughtEx.
     writer.Write("/*@*/protected boolean execCatches/*@*//*#, delegate#*/(RSBException exr, RSBIntContext ").Write(writer.NextContextName()).Write(") throws RSBException {").NewLine().Indent();
     writer.Write("boolean caughtEx = false").EndStatement();
     for (int i = 0; i < state.children.t(); i++) {
      object Cur = state.children.v(i);
      ((CatchKeyWord) Cur).Emit(writer);
     }
     writer.Write("return caughtEx").EndStatement();
     writer.Outdent().Write("}").NewLine();
     writer.CurrentContextName();
    } else {
     writer.Write("/*#, null#*/");
    }
    if (finallyBlock != null) {
     writer.Write("/*@*/protected void execFinally/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextContextName()).Write(") throws RSBException {").NewLine().Indent();
     finallyBlock.WriteXml(writer);
     writer.Outdent().Write("}").NewLine();
     writer.CurrentContextName();
    } else {
     writer.Write("/*#, null#*/");
    }
    writer.Outdent().Write("/*@*/}/*@*//*#)#*/");
   } else {
    writer.Backtrack(1).Write("/*#, null, null#*/)");
   }
   writer.Write(", ").Pop().Write(")").EndStatement();
  }
 }

 internal sealed class ScriptInputKeyword : OperationHandler
 {
  /// <summary>
  /// Each non-null parameter name is copied into _input after qw("*") is called on that item. A
  /// name with no values gets "". Given values ["1","2","3"], the first is stored under the name,
  /// and "2" and "3" are both stored under the name joined with "#" by EventDispatcher.JoinPair.
  /// </summary>
  public FeedData BuildInputParams(BusContext context, Channel channel) {
   object es = context.GetOrAddItem("_input");
   ((FeedData) es).qw("*");
   foreach (string iArg in ((string[]) channel.Tl())) {
    if (iArg == null) {
     continue;
    }
    object values = channel.TT(iArg);
    if (((string[]) values).Length == 0) {
     ((FeedData) es).yP(((string) iArg), "");
    } else {
     for (int i = 0; i < ((string[]) values).Length; i++) {
      if (i == 0) {
       ((FeedData) es).yP(((string) iArg), ((string[]) values)[i]);
      } else {
       ((FeedData) es).yP(EventDispatcher.JoinPair<string, string>((string) iArg, "#", 489, 429), ((string[]) values)[i]);
      }
     }
    }
   }

   return ((FeedData) es);
  }
  /// <summary>
  /// When (key2 ^ key1) - 18 is zero, the loop goes through step 4, stores
  /// double.IsPositiveInfinity(value) and returns it at step 2. Any other key pair goes through
  /// step 3, which sets result to true before moving on by a table lookup.
  /// </summary>
  internal static bool IsPositiveInfinite(double value, int key1, int key2) {
   bool result = false;
   int step = 6;
   while (true) {
    switch (step) {
     case 2:
      return result;
     case 3:
      result = true;
      step = CharLookup.SV[154] - 54864;
      break;
     case 4:
     case 8:
      result = double.IsPositiveInfinity(value);
      step = 2;
      break;
     case 5:
      step = ObjectList.F[125] - 41571;
      break;
     case 6:
      step = ((key2 ^ key1) - 18) == 0 ? 4 : 3;
      break;
     case 9:
     case 10:
      step = 2;
      break;
     default:
      step = 6;
      break;
    }
   }
  }
  internal sealed class RenderState {
   internal object data;
   internal SslSessionState source;
   internal PacketBuffer reader;
   internal CacheEntry node;
   internal bool isComplete;
   internal string name;
   internal SecureLogger parent;
   internal RenderState() {
   }
  }
 }

 internal sealed class ODataLinkWriter
 {
  /// <summary>
  /// Fills the popped output item with odata:path and odata:query. When wsdl is set and the popped
  /// item has a value for "", it also sets odata:wsdl and clears the _input entry and Options.l.
  /// </summary>
  public FeedData BuildODataRequest(BusContext context, Channel channel, bool wsdl) {
   object path = channel.Tq();
   object query = channel.TT();
   object output = context.PopOutput();
   if ((wsdl) && (context.PopItem().o("") != null)) {
    context.FindItem("_input").yO("", null);
    ((FeedData) output).yO("odata:wsdl", "true");
    context.Options.l = "";
   }
   (output as FeedData).yO("odata:path", ValueConverter.GD(((string) path)));
   (output as FeedData).yO("odata:query", ValueConverter.GD(((string) query)));
   object session = SessionHost.W();
   if ((session is Session) && ((session as Session).qD() != null)) {
    // An Atom content type copies the request body into both odata:postdata and atom:postdata. A
    // JSON content type copies it into json:postdata only.
    object contentType = (session as Session).qD().Ty("Content-Type");
    try {
     if (contentType is string) {
      if (MelmeTro.BeldeVio.GetProfile.ContainsText<string, string> ((string) contentType, AtomContentType, 954, 1007)) {
       object postData = (session as Session).qD().qV();
       if (!ValueConverter.b(((string) postData))) {
        (output as FeedData).yV("odata:postdata", ((string) postData));
        (output as FeedData).yV("atom:postdata", ((string) postData));
       }
       
      } else if (MelmeTro.BeldeVio.GetProfile.ContainsText<string, string> ((string) contentType, JsonContentType, 847, 794)) {
       object jsonData = (session as Session).qD().qV();
       if (!ValueConverter.b(((string) jsonData))) {
        (output as FeedData).yV("json:postdata", ((string) jsonData));
       }
      }
     }
     // The scheme becomes https only when the HTTPS header lowercases to "on". An IOException
     // anywhere in this block leaves odata:link unset.
     string scheme = "http";
     if (S3FileService.S3Location.StringEquals<string, string> (ObjectStack.ToLowerText<string>((session as Session).qD().Tl("HTTPS"), 275, 302), "on", 65, 59)) {
      scheme = "https";
     }
     object link = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string> ((string) scheme, "://", (session as Session).qD().Tl("HTTP_HOST"), (session as Session).qD().qK(), 684, 'ʣ');
     object queryString = ((Session) (session as Session)).qD().TT();
     if (!ValueConverter.b(((string) queryString))) {
      link = AttributeEncoder.JoinText<string, string, string>((string) link, "?", (string) queryString, '^', 8);
     }
     (output as FeedData).yV("odata:link", ((string) link));
    } catch (IOException) {
    }
   }

   // Only names that CharAccessor.V reports as starting with '$' are copied. The '$' is replaced
   // by "odata:", so "$top" becomes odata:top, and further values go under that name joined with
   // "#".
   object names = channel.Tl();
   for (int i = 0; i < ((string[]) (names as string[])).Length; i++) {
    object name = (names as string[])[i];
    if ((ValueConverter.b(((string) name))) || (CharAccessor.V<string> ((string) name, 0, 'ȹ', 626) != '$')) {
     continue;
    }
    object values = channel.TT(((string) name));
    object itemName = EventDispatcher.JoinPair<string, string> ((string) "odata:", ByteConverter.SubstringFrom(((string) name), 1), 112, 52);
    if (((string[]) values).Length == 0) {
     ((FeedData) (output as FeedData)).yP(((string) itemName), "");
    } else {
     for (int j = 0; j < (values as string[]).Length; j++) {
      if (j == 0) {
       (output as FeedData).yP(((string) itemName), ((string[]) values)[j]);
      } else {
       (output as FeedData).yP(EventDispatcher.JoinPair<string, string> ((string) itemName, "#", 42, 110), ((string[]) values)[j]);
      }
     }
    }
   }

   return null;
  }
  private static string AtomContentType = "application/atom+xml";
  private static string JsonContentType = "application/json";
 }

}
