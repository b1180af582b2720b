/*
 * Renders one feed item to the current responder, with its title and description overridden only
 * while that call runs. The item is looked up by name or taken from the scope. The constructor
 * reads the item, title, description, meta and encoding settings from a config node's attributes;
 * a second constructor takes them as strings plus a handler. RenderItem evaluates these formatters
 * against the context. When no description formatter exists, it takes the description from
 * whatever the child nodes (or the handler) write. EmitCode writes the same element as a call in
 * generated source, with each child's code nested inside.
 */
namespace EltaFen {
    internal sealed class PushElement : ExecutableNode {
        /// <summary>
        /// When null, RenderItem takes the description from the output of RenderChildren instead of
        /// evaluating a formatter.
        /// </summary>
        private Formatter descriptionFormatter;
        private Formatter itemFormatter;
        private Formatter metaFormatter;
        /// <summary>
        /// Holds the config node (Cipher), the handler (Policy), the title formatter
        /// (ContextSession), the encoding formatter (Credential) and the item being rendered
        /// (Certificate).
        /// </summary>
        private TlsConnectionInfo.HandshakeState state;

        public PushElement(ConfigNode node) {
            // With no handler, RenderChildren walks this node's children instead.
            state.Policy = null;
            state.Cipher = node;
            ListCursor cursor = state.Cipher.bindings.GetCursor();
            while (cursor.HasNext()) {
                Cookie attribute = (Cookie)cursor.Next();
                string name = attribute.GetName();
                string value = attribute.GetValue();
                // "item" and "title" must match exactly, ignoring case. The others match by
                // lowercase prefix, so "desc", "description" and "DESCRIPTION" all set the
                // description formatter.
                if (ByteConverter.EqualsIgnoreCase(name, "item")) {
                    itemFormatter = new Formatter(value, state.Cipher);
                } else if (ByteConverter.EqualsIgnoreCase(name, "title")) {
                    state.ContextSession = new Formatter(value, state.Cipher);
                } else if (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(name, 858, 871), "desc", 848, 862)) {
                    descriptionFormatter = new Formatter(value, state.Cipher);
                } else if (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(name, 153, 164), "meta", 198, 200)) {
                    metaFormatter = new Formatter(value, state.Cipher);
                } else if (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(name, 791, 810), "encod", 262, 264)) {
                    state.Credential = new Formatter(value, state.Cipher);
                } else {
                    // Any other attribute name aborts construction, and the error is located at
                    // this node.
                    throw new LocatedRsbException("rsb:push", AttributeEncoder.JoinText<string, string, string>("Unknown attribute ", name, ".", '\u0234', 610), state.Cipher);
                }
            }
        }

        public void Render(BusContext context) {
            context.NotifyListener();
            // Records the node's line number on the context before rendering, so errors raised
            // during RenderItem can be tied to this element.
            context.SetLevel(state.Cipher.lineNumber);
            RenderItem(this, context);
        }

        public static void RenderItem(PushElement element, BusContext context) {
            bool cdata = false;
            string description = null;
            string title = null;
            System.Collections.ArrayList savedDescription = null;
            System.Collections.ArrayList savedTitle = null;
            // CDATA mode is switched on only when the encoding formatter evaluates to "cdata",
            // ignoring case; any other value, or no encoding, leaves it off.
            if (element.state.Credential != null && S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(element.state.Credential.EvaluateRuntime(context), 661, 680), "cdata", 921, 995)) {
                cdata = true;
            }
            // A named item must resolve to FeedData or rendering fails. Without a name, the
            // scope's top value is popped; a value that is not FeedData becomes null through the
            // as-cast.
            if (element.itemFormatter != null) {
                element.state.Certificate = context.TryFindItem(element.itemFormatter.EvaluateRuntime(context)) as FeedData;
                if (element.state.Certificate == null) {
                    throw new LocatedRsbException("rsb:push", EventDispatcher.JoinPair<string, string>("No such item ", element.itemFormatter.EvaluateRuntime(context), 485, 417), element.state.Cipher);
                }
            } else {
                element.state.Certificate = context.PopScope() as FeedData;
            }
            if (element.state.ContextSession != null) {
                title = element.state.ContextSession.EvaluateRuntime(context);
            }
            // The scope value is swapped for a fresh buffer so children write into it. The finally
            // block puts the previous value back even when rendering throws, so later output is
            // not left pointing at the buffer.
            if (element.descriptionFormatter == null) {
                StreamAdapter2 previous = null;
                try {
                    try {
                        StreamBuffer buffer = new StreamBuffer();
                        previous = context.GetScopeValue() as StreamAdapter2;
                        context.SetScopeValue(buffer);
                        element.RenderChildren(context);
                        byte[] bytes = buffer.ToArray();
                        if (bytes.Length > 0) {
                            // Captured bytes are also copied to the previous stream when it is a
                            // StreamAdapter2, so the children's output still appears there as well
                            // as becoming the description.
                            if (previous != null) {
                                previous.Write(bytes);
                            }
                            description = CertificateCodec.DecodeDefaultText(bytes);
                        }
                    } catch (System.IO.IOException) {
                        throw new LocatedRsbException("rsb:push", "Unable to write to the template stream.", element.state.Cipher);
                    }
                } finally {
                    context.SetScopeValue(previous);
                    // Empty output counts as no description. For example, zero bytes leave
                    // description null, and bytes that decode to "" are reset to null, so the
                    // item's existing rss:description stays in place.
                    if (description != null && S3FileService.S3Location.StringEquals<string, string>(description, "", 365, 279)) {
                        description = null;
                    }
                }
            } else {
                description = element.descriptionFormatter.EvaluateRuntime(context);
            }
            if (description != null) {
                // The current values are saved before the override so the finally block below can
                // put them back after the responder has run.
                savedDescription = element.state.Certificate.GetValues("rss:description", false);
                element.state.Certificate.SetValue("rss:description", description);
            }
            if (title != null) {
                savedTitle = element.state.Certificate.GetValues("rss:title", false);
                element.state.Certificate.SetValue("rss:title", title);
            }
            if (cdata) {
                // This flag is not removed in the finally block, so it stays set on the item after
                // rendering.
                element.state.Certificate.SetValue("_cdata_description", "true");
            }
            FeedData meta = null;
            if (element.metaFormatter != null) {
                // A meta name that finds nothing just leaves meta null. A missing item, by
                // contrast, throws.
                meta = context.TryFindItem(element.metaFormatter.EvaluateRuntime(context)) as FeedData;
            }
            if (meta != null) {
                // The meta item is pushed as output only for the responder call and is popped
                // again in the finally block.
                context.PushOutput(meta);
            }
            try {
                context.NotifyCurrentResponder(element.state.Certificate);
            } finally {
                if (description != null) {
                    element.state.Certificate.SetValue("rss:description", savedDescription as ObjectList);
                }
                if (title != null) {
                    element.state.Certificate.SetValue("rss:title", savedTitle as ObjectList);
                }
                if (meta != null) {
                    context.TryPopOutput();
                }
            }
        }

        /// <summary>
        /// A handler, when present, replaces child rendering entirely. Otherwise children run in
        /// document order, and any child whose tag is not an ExecutableNode is skipped.
        /// </summary>
        protected internal void RenderChildren(BusContext context) {
            if (state.Policy != null) {
                state.Policy.Invoke(context);
            } else if (state.Cipher != null) {
                ListCursor cursor = state.Cipher.ListChildren().GetCursor();
                while (cursor.HasNext()) {
                    ConfigNode child = (ConfigNode)cursor.Next();
                    ExecutableNode executable = child.tag as ExecutableNode;
                    if (executable != null) {
                        executable.Render(context);
                    }
                }
            }
        }

        /// <summary>
        /// Used without a config node, so every formatter gets a null node. A null argument leaves
        /// its formatter null, which RenderItem treats the same as an absent attribute.
        /// </summary>
        public PushElement(string item, string title, string description, string meta, string encoding, Handler handler) {
            state.Policy = handler;
            if (item != null) {
                itemFormatter = new Formatter(item, (ConfigNode)null);
            }
            if (title != null) {
                state.ContextSession = new Formatter(title, (ConfigNode)null);
            }
            if (description != null) {
                descriptionFormatter = new Formatter(description, (ConfigNode)null);
            }
            if (meta != null) {
                metaFormatter = new Formatter(meta, (ConfigNode)null);
            }
            if (encoding != null) {
                state.Credential = new Formatter(encoding, (ConfigNode)null);
            }
        }

        public void EmitCode(CodeWriter writer) {
            if (state.Cipher != null) {
                // A location comment is written only when a config node exists; elements built
                // from strings have none.
                writer.WriteLocationComment(state.Cipher).NewLine();
            }
            // The five formatters are passed in the order item, title, description, meta,
            // encoding.
            writer.Write("RSBPushKeyWord.Exec(").WriteCall("RSBPushKeyWord", new object[] { itemFormatter, state.ContextSession, descriptionFormatter, metaFormatter, state.Credential });
            ObjectList children = state.Cipher != null ? state.Cipher.ListChildren() : null;
            // With children, an execChildren method holding each child's generated code is written
            // as an extra block argument. Without children, a null marker is written instead.
            if (children != null && children.GetCount() > 0) {
                writer.Backtrack(1).Write("/*@*/) {/*@*/").NewLine().Indent();
                writer.Write("/*@*/protected void execChildren/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextContextName()).Write(") throws RSBException {").NewLine().Indent();
                ListCursor cursor = children.GetCursor();
                while (cursor.HasNext()) {
                    ConfigNode child = (ConfigNode)cursor.Next();
                    ExecutableNode executable = child.tag as ExecutableNode;
                    if (executable != null) {
                        executable.EmitCode(writer);
                    }
                }
                writer.Outdent().Write("}").NewLine();
                writer.CurrentContextName();
                writer.Outdent().Write("/*@*/}/*@*//*#)#*/");
            } else {
                writer.Backtrack(1).Write("/*#, null#*/)");
            }
            writer.Write(", ").Pop().Write(")").EndStatement();
        }
    }
}
