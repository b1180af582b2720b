/*
 * Runs another script or template as an rsb:render step and routes what it writes. One constructor
 * reads keyword parameters from an XPathNode; the other takes them as values for compiled scripts.
 * RenderTemplate loads the script and refuses a root already recorded in the caller's Validity
 * list. It then picks a file, the caller's stream or a buffer as output, links input and output
 * items into a cloned context, and runs the script. The finally logic runs next, and any stored
 * error is rethrown last. AttachChild gathers catch and finally children, and Compile writes an
 * equivalent RSBRenderKeyWord.Exec call.
 */
using System;
using System.Runtime.InteropServices;

using MelmeTro;

namespace QuadeRix
{
    internal sealed class TemplateRenderer : ISyntaxVisitor, INodeVisitor, IItemReporter
    {
        private XPathNode node;
        /// <summary>
        /// The node constructor requires template or templateData. Whenever templateData is
        /// present, LoadTemplate parses it and ignores template.
        /// </summary>
        private FormatParser template;
        private FormatParser templateData;
        /// <summary>
        /// Filled from a single rsb:finally child by AttachChild. RunFinally uses it only when no
        /// FinallyHandler delegate is set.
        /// </summary>
        internal FinallyElement finallyScript;
        /// <summary>
        /// Holds the exception to rethrow after the finally steps. RenderTemplate clears it before
        /// throwing, so a later render does not start with it.
        /// </summary>
        private RSBException error;
        /// <summary>
        /// Set only by the second constructor. It makes LoadTemplate try a generated class before
        /// it loads the script file.
        /// </summary>
        private bool isCompiled;
        /// <summary>
        /// Defaults to true. When false, LoadTemplate replaces the working location with the
        /// content read from the resolved path.
        /// </summary>
        private bool runLocal;
        /// <summary>
        /// When set, HandleError returns this delegate's result and skips the catch statements.
        /// </summary>
        private ErrorCallback errorHandler;
        private KeyRingIo.RenderOptions options;

        /// <summary>
        /// Reads each Namespaces entry as a keyword name with its value and stores most values as
        /// FormatParser expressions that are evaluated later. Names compare ignoring case, and
        /// "in"/"input" and "out"/"output" are aliases. An unknown name such as "from" throws at
        /// once.
        /// </summary>
        public TemplateRenderer(XPathNode a)
        {
            options = new KeyRingIo.RenderOptions();
            template = null;
            templateData = null;
            options.SaveAs = null;
            finallyScript = null;
            options.CatchStatements = new UntypedList();
            options.ChildError = null;
            error = null;
            options.InputItem = new ChannelInfo("rsb:render input item");
            options.OnError = null;
            isCompiled = false;
            options.Label = null;
            runLocal = true;
            options.FinallyHandler = null;
            errorHandler = null;
            node = a;
            options.CatchStatements = new UntypedList();
            ListCursor iterator = (ListCursor)a.Namespaces.GetIterator();
            while (iterator.HasNext())
            {
                ServerEntry entry = (ServerEntry)iterator.Next();
                string name = (string)entry.GetKey();
                string value = (string)entry.GetExtra();

                if (TextCodec.EqualsIgnoreCase(name, "templatedata"))
                {
                    templateData = new FormatParser(value, node);
                }
                else if (TextCodec.EqualsIgnoreCase(name, "in") || TextCodec.EqualsIgnoreCase(name, "input"))
                {
                    options.Input = new FormatParser(value, node);
                }
                else if (TextCodec.EqualsIgnoreCase(name, "out") || TextCodec.EqualsIgnoreCase(name, "output"))
                {
                    options.Output = new FormatParser(value, node);
                }
                else if (TextCodec.EqualsIgnoreCase(name, "to"))
                {
                    options.To = new FormatParser(value, node);
                }
                else if (TextCodec.EqualsIgnoreCase(name, "saveas"))
                {
                    options.SaveAs = new FormatParser(value, node);
                }
                else if (TextHelper2.Matches(name, "runlocal", 481, 473))
                {
                    // runlocal is true only for a value matching "true" or "1" after EncodeValue.
                    // Any other value, such as "no", sets it false.
                    runLocal = TextHelper2.Matches(TransferEventsBase.EncodeValue(value, (char)681, 690), "true", 252, 203) || TextHelper2.Matches(TransferEventsBase.EncodeValue(value, (char)538, 513), "1", 473, 494);
                }
                else if (TextCodec.EqualsIgnoreCase(name, "onerror"))
                {
                    options.OnError = value;
                }
                else if (TextHelper2.Matches(TransferEventsBase.EncodeValue(name, (char)902, 925), "template", 585, 625))
                {
                    template = new FormatParser(value, node);
                }
                else
                {
                    throw new RsbScriptException("rsb:render", TransferPump.ReplaceText("Unknown keyword parameter ", name, ".", (char)225, (char)234), node);
                }
            }

            // templatedata alone is enough, so only a missing pair is rejected.
            if (template == null && templateData == null)
            {
                throw new RsbScriptException("rsb:render", "The parameter template must be specified.", node);
            }

            // options.ChildError holds an error left by AttachChild for a disallowed child element,
            // reported here once parsing is done.
            if (options.ChildError != null)
            {
                throw new RsbScriptException("rsb:render", options.ChildError, node);
            }
        }

        /// <summary>
        /// Each non-null string becomes a FormatParser with no node, and a null string leaves that
        /// field unset. onError, local and label are stored as given.
        /// </summary>
        public TemplateRenderer(string templateValue, string templateDataValue, string input, string output, string to, string saveAs, string onError, bool local, string label, ErrorCallback catchHandler, ItemCallback finallyHandler)
        {
            options = new KeyRingIo.RenderOptions();
            template = null;
            templateData = null;
            options.SaveAs = null;
            finallyScript = null;
            options.CatchStatements = new UntypedList();
            options.ChildError = null;
            error = null;
            options.InputItem = new ChannelInfo("rsb:render input item");
            options.OnError = null;
            isCompiled = false;
            options.Label = null;
            runLocal = true;
            options.FinallyHandler = null;
            errorHandler = null;
            errorHandler = catchHandler;
            options.FinallyHandler = finallyHandler;
            isCompiled = true;
            if (templateValue != null)
            {
                template = new FormatParser(templateValue, (XPathNode)null);
            }
            if (templateDataValue != null)
            {
                templateData = new FormatParser(templateDataValue, (XPathNode)null);
            }
            if (input != null)
            {
                options.Input = new FormatParser(input, (XPathNode)null);
            }
            if (output != null)
            {
                options.Output = new FormatParser(output, (XPathNode)null);
            }
            if (to != null)
            {
                options.To = new FormatParser(to, (XPathNode)null);
            }
            if (saveAs != null)
            {
                options.SaveAs = new FormatParser(saveAs, (XPathNode)null);
            }
            options.OnError = onError;
            runLocal = local;
            options.Label = label;
        }

        public void WriteTo(ScriptContext a)
        {
            a.Finish();
            a.SetLevel(node.Position);
            RenderTemplate(this, a);
        }

        /// <summary>
        /// a is the renderer and b the caller's context. The script runs in a clone of b, while
        /// item lookups, created items and the evaluation of To and SaveAs use b itself.
        /// </summary>
        public static void RenderTemplate(TemplateRenderer a, ScriptContext b)
        {
            ScriptContext context = null;
            InputStream output = null;

            try
            {
                IKeywordResolver script = a.LoadTemplate(b);
                string rootPath = null;

                // rootPath stays null when the script has no root keyword or its path is empty.
                // Otherwise it is unescaped and put into forward slashes, the same form used for
                // the stored paths below.
                if (script.GetRootKeyWord() != null && !RsbUtilities.IsNullOrEmpty(script.GetRootKeyWord().j()))
                {
                    rootPath = RsbUtilities.ToForwardSlashes(RsbUtilities.UnescapeText(script.GetRootKeyWord().j()));
                }

                int m = 0;
                // Stored entries are either keyword resolvers, whose root keyword is taken, or
                // HelpPageBase objects, which are used directly. If A renders B and B renders A,
                // A's root is still recorded when B reaches this loop, so the nested render throws
                // instead of recursing.
                while (m < b.Format.Validity.E())
                {
                    object entry;

                    if (b.Format.Validity.A(m) is IKeywordResolver)
                    {
                        entry = ((IKeywordResolver)b.Format.Validity.A(m)).GetRootKeyWord();
                    }
                    else
                    {
                        entry = (HelpPageBase)b.Format.Validity.A(m);
                    }
                    string path = RsbUtilities.ToForwardSlashes(RsbUtilities.UnescapeText((entry as HelpPageBase).j()));

                    if (TextHelper2.Matches(path, rootPath, 343, 352))
                    {
                        throw new RsbScriptException("rsb:render", "Unable to render template because scripts circular references.", a.node);
                    }

                    m++;
                }

                // Output selection: saveas writes to a file, and no to with an onerror other than
                // "clear" writes straight to the caller's stream. Every other case collects bytes
                // in a StreamBuffer to be written later.
                if (a.options.SaveAs != null)
                {
                    string directory = (string)b.separators.A();
                    // The evaluated SaveAs value is resolved against b.separators.A(). A
                    // FileNotFoundException while opening the file becomes an rsb:render script
                    // error.
                    string path = RsbUtilities.ResolvePath(b, directory, a.options.SaveAs.EvaluateRequired(b));

                    try
                    {
                        output = new ArchiveWriter2(path);
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                        throw new RsbScriptException("rsb:render", TransferPump.ReplaceText("Unable to render template because: ", ExceptionMessageReader.GetExceptionMessage(ex, 674, 753), ".", (char)1006, (char)997), a.node);
                    }
                    context = b.Clone(a, (InputStream)null, output);
                }
                else if (a.options.To == null && (a.options.OnError == null || !TextHelper2.Matches(TransferEventsBase.EncodeValue(a.options.OnError, (char)838, 861), "clear", 648, 703)))
                {
                    context = b.Clone(a, (InputStream)null, b.GetConfigField());
                }
                else
                {
                    // With onerror="clear" and no to, output is buffered. If the script fails, the
                    // write below is skipped and none of its partial output reaches the caller.
                    output = new StreamBuffer();
                    context = b.Clone(a, (InputStream)null, output);
                }
                // The clone shares the caller's Format, so Validity entries recorded below are
                // seen by nested renders.
                context.Format = b.Format;
                context.outputs = b.outputs;
                ChannelInfo input = (ChannelInfo)context.GetOrCreateItem("_input");
                // Query parameters parsed from the template name into options.InputItem become part of
                // _input, ahead of any named input items.
                input.RemoveChild(a.options.InputItem);

                if (a.options.Input != null)
                {
                    // The Input value is split into item names, and each name must already exist
                    // in b. For in="a missing", a is handled and then the render throws naming
                    // "missing".
                    UntypedList names = (UntypedList)RsbUtilities.SplitTokens(TransferEventsBase.EncodeValue(a.options.Input.EvaluateRequired(b), (char)994, 1017), null);

                    for (m = 0; m < names.CountItems(); m++)
                    {
                        ChannelInfo item = b.FindItem((string)names.GetAt(m)) as ChannelInfo;

                        if (item == null)
                        {
                            throw new RsbScriptException("rsb:render", TransferPump.ReplaceText("Item ", (string)names.GetAt(m), " used as an input item does not exist.", (char)672, (char)683), a.node);
                        }
                        input.RemoveChild(item);
                    }
                }

                if (a.options.Output != null)
                {
                    // Each output name is created as an item in the caller's context b, then given
                    // with its Name to the clone's objects.
                    UntypedList names = (UntypedList)RsbUtilities.SplitTokens(TransferEventsBase.EncodeValue(a.options.Output.EvaluateRequired(b), (char)88, 67), null);

                    for (m = 0; m < names.CountItems(); m++)
                    {
                        ChannelInfo item = (ChannelInfo)b.CreateItem((string)names.GetAt(m));
                        context.objects.b(item.Name, item);
                    }
                }

                // The root is recorded just before execution so nested renders meet it in the
                // circular check. The finally block calls Validity.P() again on every path.
                b.Format.Validity.P((object)script.GetRootKeyWord());

                try
                {
                    try
                    {
                        // A BreakOutsideLoopException from here is swallowed below, which ends the
                        // render without error and skips the buffer write.
                        script.ExecRSB(context);

                        if (output is StreamBuffer)
                        {
                            byte[] data = ((StreamBuffer)output).ToArray();

                            try
                            {
                                if (data != null && data.Length > 0)
                                {
                                    if (a.options.To == null)
                                    {
                                        b.GetConfigField().uOW(data);
                                    }
                                    else
                                    {
                                        string target = a.options.To.EvaluateRequired(b);
                                        // to="result.html" creates item "result" in b and sets its
                                        // "html" attribute. to="html" has no dot and to=".html"
                                        // has its dot at 0, so both set that whole text as an
                                        // attribute on PeekExtraItem instead.
                                        int dot = SocketSupport.IndexOfChar(target, '.', 799, 857);
                                        ChannelInfo item = null;

                                        if (dot > 0)
                                        {
                                            item = (ChannelInfo)b.CreateItem(TextCodec.Substring(target, 0, dot));
                                            target = TextCodec.TailOfString(target, dot + 1);
                                        }
                                        else
                                        {
                                            item = (ChannelInfo)b.PeekExtraItem();
                                        }
                                        item.AddAttribute(target, DataCodec.DecodeNullTerminated(data));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception while writing the buffer is reported as an
                                // rsb:render script error that carries the exception's message.
                                throw new RsbScriptException("rsb:render", ProtocolException.GetMessage(ex), a.node);
                            }
                        }
                    }
                    catch (BreakOutsideLoopException)
                    {
                    }
                    catch (RSBException ex)
                    {
                        // The error is stored in a.error instead of being thrown, so the finally
                        // logic still runs first. An RSBException thrown by a catch handler
                        // replaces the original; an unhandled original is kept as it is.
                        bool handled = false;
                        try
                        {
                            handled = a.HandleError(ex, b);
                        }
                        catch (RSBException handlerError)
                        {
                            a.error = handlerError;
                            handled = true;
                        }

                        if (!handled)
                        {
                            a.error = ex;
                        }
                    }
                }
                finally
                {
                    // If RunFinally itself throws, the pending error thrown in the inner finally
                    // replaces that exception.
                    b.Format.Validity.P();

                    try
                    {
                        a.RunFinally(b);
                    }
                    finally
                    {
                        if (a.error != null)
                        {
                            RSBException pending = a.error;
                            a.error = null;
                            throw pending;
                        }
                    }
                }
            }
            finally
            {
                // Only a file or buffer opened here is closed, and an IOException on close is
                // ignored. The caller's stream from GetConfigField is never assigned to output, so
                // it stays open.
                if (output != null)
                {
                    try
                    {
                        output.CloseStream();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The FinallyHandler delegate takes precedence, so at most one of the two finally forms
        /// runs.
        /// </summary>
        protected internal void RunFinally(ScriptContext a)
        {
            if (options.FinallyHandler != null)
            {
                options.FinallyHandler(a);
            }
            else if (finallyScript != null)
            {
                finallyScript.WriteTo(a);
            }
        }

        /// <summary>
        /// Gives the exception to each catch statement in order until one reports HasCaught. It
        /// returns false when none catches or the list is empty, which leaves the error pending in
        /// RenderTemplate.
        /// </summary>
        protected internal bool HandleError(RSBException a, ScriptContext b)
        {
            if (errorHandler != null)
            {
                return errorHandler(a, b);
            }

            for (int c = 0; c < options.CatchStatements.CountItems(); c++)
            {
                CatchStatement statement = (CatchStatement)options.CatchStatements.GetAt(c);
                statement.SetException(a);
                statement.WriteTo(b);

                if (statement.HasCaught())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Inline templateData is parsed directly. Otherwise the evaluated template name is
        /// resolved and loaded as a rich template, a compiled class or a script file.
        /// </summary>
        private IKeywordResolver LoadTemplate(ScriptContext a)
        {
            object b = null;

            if (templateData != null)
            {
                string data = templateData.EvaluateRequired(a);
                RsbScript script = new RsbScript((string)null);
                b = script;
                script.Parse((string)a.separators.A(), null, data, null, null);
            }
            else
            {
                string name = template.EvaluateRequired(a);
                bool isRich = false;

                if (TextHelper2.Matches(name, "template://", 270, 310))
                {
                    isRich = true;
                    name = TextCodec.TailOfString(name, EncodeStream.GetStringLength("template://", 507, 460));
                }
                string[] parts = new string[2];
                // parts[0] serves below as the template path, and a ".xlsx" suffix on it also
                // marks the template as rich.
                RsbUtilities.ParseQueryParameters(name, options.InputItem, parts);

                if (!isRich && parts[0] != null && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(parts[0], ".xlsx", 524, (char)529))
                {
                    isRich = true;
                }
                string location = (string)a.separators.A();
                string path = RsbUtilities.ResolvePath(a, location, parts[0]);

                if (!runLocal)
                {
                    location = RsbUtilities.ReadContentOrNull(path);
                }

                if (isRich)
                {
                    RichTemplate rich = new RichTemplate(parts[0], location);
                    b = rich;
                    rich.Reset();
                }
                else
                {
                    // A compiled class named from the template path is tried first, and an
                    // RSBException there is swallowed. Any result that is not a keyword resolver
                    // falls back to loading the script file at path.
                    if (isCompiled)
                    {
                        try
                        {
                            string className = TransferPump.ReplaceText(CodeWriter.ToClassNameSimple(parts[0]), ".", CodeWriter.ToClassNameFromFile(parts[0]), (char)768, (char)779);
                            b = a.GetFilter(className);
                            FileScript.AttachRoot(a, b as IKeywordResolver, location, parts[0]);
                        }
                        catch (RSBException)
                        {
                        }
                    }

                    if (!(b is IKeywordResolver))
                    {
                        RsbScript script = new RsbScript(path, location);
                        b = script;
                        script.LoadFile();
                    }
                }
            }

            return b as IKeywordResolver;
        }

        /// <summary>
        /// Catch children are detached from the node and queued in document order. A second
        /// rsb:finally throws immediately instead of waiting for the constructor.
        /// </summary>
        public void AttachChild(XPathNode a)
        {
            if (a.pendingValue is CatchStatement)
            {
                node.RemoveChild(a);
                options.CatchStatements.Push(a.pendingValue);
            }
            else if (a.pendingValue is FinallyElement)
            {
                if (finallyScript == null)
                {
                    finallyScript = (FinallyElement)a.pendingValue;
                }
                else
                {
                    throw new RsbScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", node);
                }
                node.RemoveChild(a);
            }
            else
            {
                options.ChildError = "Only rsb:catch or rsb:finally may be used within rsb:render.";
            }
        }

        public void AddItem(ScriptContext a, ChannelInfo b)
        {
        }

        /// <summary>
        /// Writes code that rebuilds this step: a field reference when a node exists, then a call
        /// to RSBRenderKeyWord.Exec.
        /// </summary>
        public void Compile(CodeWriter a)
        {
            if (node != null)
            {
                a.WriteFieldReference(node).NewLine();
            }
            CodeWriter call = a.Write("RSBRenderKeyWord.Exec(");
            // These arguments, template through runLocal, follow the order of the second
            // constructor's first eight parameters.
            object[] arguments = new object[] { template, templateData, options.Input, options.Output, options.To, options.SaveAs, options.OnError, runLocal, "getWorkingDirectory()" };
            call.q("RSBRenderKeyWord", arguments);

            if (finallyScript != null || options.CatchStatements.CountItems() > 0)
            {
                a.X(1).Write("/*@*/) {/*@*/").NewLine().Indent();

                if (options.CatchStatements.CountItems() > 0)
                {
                    a.Write("/*@*/protected boolean execCatches/*@*//*#, delegate#*/(RSBException exr, RSBIntContext ").Write(a.NextTempName()).Write(") throws RSBException {").NewLine().Indent();
                    a.Write("boolean caughtEx = false").EndStatement();

                    for (int b = 0; b < options.CatchStatements.CountItems(); b++)
                    {
                        CatchStatement statement = (CatchStatement)options.CatchStatements.GetAt(b);
                        statement.Compile(a);
                    }
                    a.Write("return caughtEx").EndStatement();
                    a.Outdent().Write("}").NewLine();
                    a.D();
                }
                else
                {
                    a.Write("/*#, null#*/");
                }

                if (finallyScript != null)
                {
                    a.Write("/*@*/protected void execFinally/*@*//*#, delegate#*/(RSBIntContext ").Write(a.NextTempName()).Write(") throws RSBException {").NewLine().Indent();
                    finallyScript.Compile(a);
                    a.Outdent().Write("}").NewLine();
                    a.D();
                }
                else
                {
                    a.Write("/*#, null#*/");
                }
                a.Outdent().Write("/*@*/}/*@*//*#)#*/");
            }
            else
            {
                a.X(1).Write("/*#, null, null#*/)");
            }
            a.Write(", ").S().Write(")").EndStatement();
        }

        /// <summary>
        /// Groups a stage counter, a callback, an array of async results and an index.
        /// LayoutKind.Auto lets the runtime choose the field order.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct AsyncWaitState
        {
            internal int stage;
            internal AsyncCallback callback;
            internal IAsyncResult[] results;
            internal int index;
        }
    }
}
