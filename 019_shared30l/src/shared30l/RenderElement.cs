using System;

namespace shared30l
{
	using MelmeTro;

    /// <summary>
    /// Runs another script as a child of the current session, named and parameterized by the
    /// template attribute. The constructor reads the element's attributes, and Dispatch collects
    /// nested catch and finally handlers. Process resolves and parses the script, wires selected
    /// caller items into the child session, runs it, and routes RSBExceptions through the catch
    /// handlers. An error that no handler takes, or one raised inside a handler, is held in
    /// pendingError and rethrown only after the finally handler has run.
    /// </summary>
    internal sealed class RenderElement : IProcessor, IDispatcher
    {
        private XPathNode node;
        private FormatString input;
        /// <summary>
        /// Required, and evaluated on each Process call into a query that fills inputItem and
        /// scriptRefs.
        /// </summary>
        private FormatString template = null;
        private FormatString output = null;
        internal FinallyNode finallyHandler = null;
        private NodeList catchHandlers = new NodeList();
        private string parseError = null;
        private MelmeTro.RSBException pendingError = null;
        /// <summary>
        /// One instance is reused by every Process call on this element.
        /// </summary>
        private ItemAttributes inputItem = new ItemAttributes("rsb:render input item");
        private string onError = null;
        /// <summary>
        /// Filled by WebUtils.ParseQuery; only the first entry is read here, and it is passed to
        /// ResolvePath.
        /// </summary>
        private string[] scriptRefs = new string[2];
        public RenderElement(XPathNode node)
        {
            this.node = node;

            catchHandlers = new NodeList();
            ItemEnumerator attributes = node.Attributes.nt();
            while (attributes.nl())
            {
                PrefixedEntry entry = (PrefixedEntry)attributes.nU();
                var name = entry.GetName();
                var value = entry.GetValue();

                // Only template is matched without regard to case. The other keywords are prefix
                // tests, so any name starting with in or out is taken as input or output, and an
                // unknown name throws at once.
                if (name.ToLower().Equals("template"))
                {
                    this.template = new FormatString(value, this.node);
                }
                else if (name.StartsWith("in") || name.StartsWith("input"))
                {
                    this.input = new FormatString(value, this.node);
                }
                else if (name.StartsWith("out") || name.StartsWith("output"))
                {
                    this.output = new FormatString(value, this.node);
                }
                else if (name.StartsWith("onerror"))
                {
                    this.onError = value;
                }
                else
                {
                    throw new RssScriptException("rsb:render", "Unknown keyword parameter " + name + ".", this.node);
                }
            }

            if (this.template == null)
            {
                throw new RssScriptException("rsb:render", "The parameter template must be specified.", this.node);
            }

            if (this.parseError != null)
            {
                throw new RssScriptException("rsb:render", this.parseError, this.node);
            }
        }

        public void Process(QuerySession session)
        {
            session.InvokeErrorHandler();
            session.SetDepth(this.node.Depth);
            QuerySession current = session;
            QuerySession outparam = null;
            BufferWriter buffer = null;
            String name;
            WebUtils.ParseQuery(this.template.EvaluateAtRuntime(session), this.inputItem, this.scriptRefs);
            name = (String)session.keyStack.nB();
            ScriptParser script = new ScriptParser(WebUtils.ResolvePath(session, name, this.scriptRefs[0]), name);
            script.ParseScript();
            // When onerror starts with clear, the child writes into a buffer that is copied to the
            // current scope only after the script finishes without error, so a failed run leaves
            // no partial output. Otherwise the child writes straight to the current scope.
            if (this.onError != null && this.onError.StartsWith("clear"))
            {
                buffer = new BufferWriter();
                outparam = session.CreateChild((IApplier)null, (ByteStream)null, (ByteStream)buffer);
            }
            else
            {
                outparam = session.CreateChild((IApplier)null, (ByteStream)null, current.GetCurrentScope());
            }

            // The child is handed the caller's own settings and pendingItems objects.
            outparam.settings = current.settings;
            outparam.pendingItems = current.pendingItems;

            ItemAttributes inputs = outparam.EnsureItem(QuerySession.InputKey);
            inputs.RemoveChild(this.inputItem);
            if (this.input != null)
            {
                // Input item names are lowercased and split before lookup, and a name with no
                // matching item throws before the script runs.
                NodeList names = WebUtils.SplitKeyValues(this.input.EvaluateAtRuntime(session).ToLower(), (string)null);
                var index = 0;
                while (index < names.nU())
                {
                    ItemAttributes item = session.FindItem((string)names.y(index));
                    if (item == null)
                    {
                        throw new RssScriptException("rsb:render", "Item " + (string)names.y(index) + " used as an input item does not exist.", this.node);
                    }
                    inputs.RemoveChild(item);
                    index++;
                }
            }

            if (this.output != null)
            {
                NodeList names = WebUtils.SplitKeyValues(this.output.EvaluateAtRuntime(session).ToLower(), (string)null);
                var index = 0;
                while (index < names.nU())
                {
                    // Each output name is created in the caller if needed and registered in the
                    // child's items under its own name. The script therefore works on the same
                    // item object the caller holds.
                    ItemAttributes item = current.GetOrCreateItem((string)names.y(index));
                    outparam.items.MK(item.Name, item);
                    index++;
                }
            }

            try
            {
                script.Run(outparam);

                if (buffer != null)
                {
                    byte[] data = buffer.nt();

                    try
                    {
                        current.GetCurrentScope().WriteBytes(data);
                    }
                    catch (System.Exception ex)
                    {
                        throw new RssScriptException("rsb:render", ServiceException.DescribeException(ex), this.node);
                    }
                }
            }
            catch (BreakStatementException)
            {
                // return
            }
            catch (MelmeTro.RSBException error)
            {
                // BreakStatementException above ends the script quietly. Other RSBExceptions go to
                // the catch handlers, which only record what must be rethrown.
                this.HandleError(session, error);
            }
            finally
            {
                try
                {
                    if (finallyHandler != null)
                    {
                        finallyHandler.Process(session);
                    }
                }
                finally
                {
                    // The pending error is cleared before it is thrown, so a later Process call on
                    // this element does not rethrow it. It is thrown after the finally handler
                    // runs, and if that handler threw, it replaces the handler's exception.
                    if (this.pendingError != null)
                    {
                        MelmeTro.RSBException pending = this.pendingError;
                        this.pendingError = null;
                        throw pending;
                    }
                }
            }
        }

        private void HandleError(QuerySession session, MelmeTro.RSBException error)
        {
            // Handlers run in the order they were dispatched until one reports handled. Example:
            // with two handlers where the first does not handle the error, the second runs; if the
            // second throws, that exception becomes pendingError and the original error is
            // dropped.
            var handled = false;

            try
            {
                var index = 0;
                while (index < this.catchHandlers.nU())
                {
                    RsbCatchHandler handler = (RsbCatchHandler)this.catchHandlers.y(index);
                    handler.SetError(error);
                    handler.Process(session);

                    if (handled = handler.IsHandled())
                    {
                        // Continue execution after /rsb:catch
                        break;
                    }

                    index++;
                }
            }
            catch (MelmeTro.RSBException inner)
            {
                // exception in catch or finally block.
                this.pendingError = inner;
                handled = true;
            }

            // When no handler takes it, the original error goes back to the caller.
            if (!handled)
            {
                // Return exception to caller
                this.pendingError = error;
            }
        }

        public string GetProcessName()
        {
            string text = this.template.ToPlainText();

            return text;
        }

        /// <summary>
        /// Catch and finally children are detached from the node and kept here, and at most one
        /// finally is allowed. Any other child only records parseError instead of throwing.
        /// </summary>
        public void Dispatch(XPathNode child)
        {
            if (child.Tag is RsbCatchHandler)
            {
                this.node.RemoveChild(child);
                this.catchHandlers.r(child.Tag);
            }
            else if (child.Tag is FinallyNode)
            {
                if (this.finallyHandler == null)
                {
                    this.finallyHandler = (FinallyNode)child.Tag;
                }
                else
                {
                    throw new RssScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", this.node);
                }

                this.node.RemoveChild(child);
            }
            else
            {
                this.parseError = "Only rsb:catch or rsb:finally may be used within rsb:render.";
            }
        }
    }

}
