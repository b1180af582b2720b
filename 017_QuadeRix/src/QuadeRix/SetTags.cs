/*
 * Implements three set-style tags that write attributes onto context items. SetTag reads the item,
 * attr, value, ns and copyfrom settings. Its Execute resolves the target item, stores the value
 * returned by the virtual GetValue, then applies the namespace and copies from another item, in
 * that order. SetCodeTag changes only the tag name and GetValue, returning raw text instead of an
 * evaluated result. SetMultiTag splits its body text into name=value lines, builds one hostless
 * SetTag per line, and runs or compiles them in sequence; each tag's Compile writes source text
 * that calls an Exec method with the same parsers.
 */
namespace QuadeRix {
    using System;
    using MelmeTro;

    /// <summary>
    /// Base set tag; subclasses change only GetTagName and GetValue, which Execute and the error
    /// messages call virtually.
    /// </summary>
    internal class SetTag : ISyntaxVisitor {
        
        /// <summary>
        /// Parser for copyfrom; Initialize forbids combining it with attr.
        /// </summary>
        private FormatParser copyFromParser;
        
        /// <summary>
        /// Parser for item; when it is null, Execute works on the context's PeekExtraItem instead.
        /// </summary>
        private FormatParser itemParser;
        
        /// <summary>
        /// Parser for ns, evaluated in Execute into a prefix and URI that are set on the target
        /// item.
        /// </summary>
        private FormatParser nsParser;
        
        /// <summary>
        /// Its Inner holds the attr parser; Initialize requires either it or itemParser to be set.
        /// </summary>
        private MelmeTro.help.mft.pg_op_fileread_rst.WrapperState attrState;
        /// <summary>
        /// The parent host node.
        /// </summary>
        protected internal XPathNode host;
        /// <summary>
        /// The parser of the value parameter.
        /// </summary>
        protected internal FormatParser valueParser;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lhost">The parent host object</param>
        public SetTag(XPathNode lhost) {
            // host is assigned before Initialize because every parser and error built there takes
            // it.
            this.host = lhost;
            string item = null;
            string attr = null;
            string value = null;
            string ns = null;
            string copyfrom = null;
            ListCursor cursor = this.host.Namespaces.GetIterator();
            while (cursor.HasNext()) {
                ServerEntry entry = (ServerEntry)cursor.Next();
                string name = entry.GetKey();
                string text = entry.GetExtra();
                // Each recognised setting is kept as raw text, and if a setting appears twice the
                // later text wins; Initialize then builds the parsers.
                if (TextHelper2.Matches<string, string>(name, "item", 316, 267)) {
                    item = text;
                } else if (TextHelper2.Matches<string, string>(name, "attr", 496, 455)) {
                    attr = text;
                } else if (TextHelper2.Matches<string, string>(name, "value", 675, 660)) {
                    value = text;
                } else if (TextHelper2.Matches<string, string>(name, "ns", 122, 77)) {
                    ns = text;
                } else if (TextHelper2.Matches<string, string>(name, "copyfrom", 299, 284)) {
                    copyfrom = text;
                } else {
                    // Any other setting name is rejected, and the error names the tag through the
                    // virtual GetTagName.
                    throw new RsbScriptException(GetTagName(), TransferPump.ReplaceText<string, string, string>("Unknown attribute \"", name, "\".", '\u0008', '\u0003'), this.host);
                }
            }
            Initialize(item, attr, value, ns, copyfrom);
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item">item parameter</param>
        /// <param name="attr">attribute parameter</param>
        /// <param name="value">value parameter</param>
        /// <param name="ns">name space parameter</param>
        /// <param name="copyfrom">copy from parameter</param>
        public SetTag(string item, string attr, string value, string ns, string copyfrom) {
            // Used without a host, as SetMultiTag does; host stays null and the parsers are built
            // with a null node.
            Initialize(item, attr, value, ns, copyfrom);
        }
        
        /// <summary>
        /// Set up the state of the tag
        /// </summary>
        private void Initialize(string item, string attr, string value, string ns, string copyfrom) {
            // Only supplied settings get a parser, so a null field later means that setting was
            // absent.
            if (item != null) {
                itemParser = new FormatParser(item, this.host);
            }
            if (attr != null) {
                attrState.Inner = new FormatParser(attr, this.host);
            }
            if (value != null) {
                valueParser = new FormatParser(value, this.host);
            }
            if (ns != null) {
                nsParser = new FormatParser(ns, this.host);
            }
            if (copyfrom != null) {
                copyFromParser = new FormatParser(copyfrom, this.host);
            }
            // First rule: there must be a target, either an attribute or an item. Second rule:
            // copyfrom copies into a whole item, so it may not go with attr, while item plus
            // copyfrom is allowed.
            if (attrState.Inner == null && itemParser == null) {
                throw new RsbScriptException(GetTagName(), "The 'attr' or the 'item' parameter  must be specified.", this.host);
            }
            if (copyFromParser != null && attrState.Inner != null) {
                throw new RsbScriptException(GetTagName(), "You cannot copy an item into an attribute.", this.host);
            }
        }
        
        /// <summary>
        /// Evaluates the command.
        /// </summary>
        public void WriteTo(ScriptContext context) {
            // Same opening as the select tag's WriteTo: Finish, then SetLevel at the host
            // position, before the static Execute runs.
            context.Finish();
            context.SetLevel(this.host.Position);
            Execute(this, context);
        }
        
        /// <summary>
        /// The static version of WriteTo.
        /// </summary>
        public static void Execute(SetTag tag, ScriptContext context) {
            ChannelInfo item;
            // The item is resolved first because the attr, ns and copyfrom steps all apply to it.
            if (tag.itemParser != null) {
                item = context.CreateItem(tag.itemParser.EvaluateRequired(context));
            } else {
                item = context.PeekExtraItem();
            }
            string attr = null;
            if (tag.attrState.Inner != null) {
                attr = tag.attrState.Inner.EvaluateRequired(context);
            }
            // The value is fetched before the dot check, so GetValue, which may run child
            // commands, runs even when the error below is then thrown.
            if (attr != null) {
                string value = tag.GetValue(context);
                int dot = SocketSupport.IndexOfChar<string>(attr, '.', 922, 988);
                // A dotted attr already names its item, so giving item as well is an error;
                // building the message evaluates the item parser a second time.
                if (tag.itemParser != null && dot != -1) {
                    string[] parts = new string[] {
                        "You can either specify an item name using the item parameter or as part of the attr not both. Item parameter specified is ",
                        tag.itemParser.EvaluateRequired(context),
                        " and attr parameter specified is ",
                        attr,
                        "."
                    };
                    throw new RsbScriptException(tag.GetTagName(), MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 872, 855), tag.host);
                }
                // For attr "order.total", the value goes to attribute total of
                // CreateItem("order"); for "total", it goes to the item chosen above.
                if (dot != -1) {
                    ChannelInfo target = context.CreateItem(TextCodec.Substring(attr, 0, dot));
                    target.AddAttribute(TextCodec.TailOfString(attr, dot + 1), value);
                } else {
                    item.AddAttribute(attr, value);
                }
            }
            // The ns and copyfrom steps run after the attribute step, so when both are present the
            // namespace is set before the copy.
            if (tag.nsParser != null) {
                NamespaceDeclaration declaration = new NamespaceDeclaration(tag.nsParser.EvaluateRequired(context));
                if (declaration != null) {
                    item.SetCustomAttribute(declaration.Prefix, declaration.Uri);
                } else {
                    throw new RsbScriptException(tag.GetTagName(), PathAndCryptoSupport.JoinPaths<string, string>("Invalid namespace: ", tag.nsParser.EvaluateRequired(context), 834, 869), tag.host);
                }
            }
            if (tag.copyFromParser != null) {
                // The copy source must already exist: if LookupItem returns null, execution stops
                // with an error, and the parser is evaluated again for the message.
                ChannelInfo source = context.LookupItem(tag.copyFromParser.EvaluateRequired(context));
                if (source == null) {
                    throw new RsbScriptException(tag.GetTagName(), TransferPump.ReplaceText<string, string, string>("The item ", tag.copyFromParser.EvaluateRequired(context), " does not exist.", 'Ħ', 'ĭ'), tag.host);
                }
                item.CopyFrom(source, true);
            }
        }
        
        /// <summary>
        /// Return tag name
        /// </summary>
        protected internal virtual string GetTagName() {
            // Used in every error message, so subclasses override it to report their own tag name.
            return "rsb:set";
        }
        
        /// <summary>
        /// Gets the value at evaluation time.
        /// </summary>
        /// <parameter name="context">The executing environment.</parameter>
        /// <returns></returns>
        protected internal virtual string GetValue(ScriptContext context) {
            // Starts as the empty string, which is what is returned when there is neither a value
            // setting nor a host.
            string result = "";
            if (valueParser == null && this.host != null) {
                // Without a value setting, the value is the rendered output of the host's
                // children: the context's config field is swapped for a fresh buffer, every child
                // that is an ISyntaxVisitor writes into it, and the bytes are decoded to a string.
                InputStream previous = null;
                try {
                    StreamBuffer buffer = new StreamBuffer();
                    previous = context.GetConfigField();
                    context.SetConfigField(buffer);
                    ListCursor cursor = ((UntypedList)this.host.CollectNodes()).GetIterator();
                    while (cursor.HasNext()) {
                        XPathNode child = (XPathNode)cursor.Next();
                        ISyntaxVisitor command = child.pendingValue as ISyntaxVisitor;
                        if (command != null) {
                            command.WriteTo(context);
                        }
                    }
                    result = DataCodec.DecodeNullTerminated(buffer.ToArray());
                } finally {
                    // Restored in the finally block, so the caller's config field comes back even
                    // if a child command throws.
                    context.SetConfigField(previous);
                }
            } else if (valueParser != null) {
                // A value setting takes priority, so children are ignored whenever value is given.
                result = valueParser.EvaluateRequired(context);
            }
            return result;
        }
        
        /// <summary>
        /// Get variable and populate the source with it
        /// </summary>
        public void Compile(CodeWriter writer) {
            if (this.host != null) {
                writer.WriteFieldReference(this.host).NewLine();
            }
            // For a string form like "A.B.SetTag", the last dot leaves className as "SetTag"; dot
            // > 0 leaves a string whose only dot is at index 0 unchanged.
            string className = FileUtils.ToStringOrBlank(this);
            int dot = OpeningParenToken.FindLastIndex<string>(className, '.', 531, 'ɗ');
            if (dot > 0) {
                className = TextCodec.TailOfString(className, dot + 1);
            }
            // Mirrors GetValue: without a value setting, the emitted code swaps the context's
            // template stream for a memory stream inside try, compiles each child so it writes
            // there, and restores the saved stream in finally.
            if (valueParser == null && this.host != null) {
                string streamVar = writer.NextUniqueName("");
                writer.Write(TransferPump.ReplaceText<string, string, string>("OutputStream ", streamVar, " = null", 'Υ', 'ή')).EndStatement();
                writer.Write("try {").NewLine().Indent();
                writer.Write("ByteArrayOutputStream memStream = new ByteArrayOutputStream()").EndStatement();
                writer.Write(PathAndCryptoSupport.JoinPaths<string, string>(streamVar, " = ", 463, 488)).WriteContext().Write(".getTemplateStream()").EndStatement();
                writer.WriteContext().Write(".setTemplateStream(memStream)").EndStatement();
                ListCursor cursor = ((UntypedList)this.host.CollectNodes()).GetIterator();
                while (cursor.HasNext()) {
                    XPathNode child = (XPathNode)cursor.Next();
                    ISyntaxVisitor command = child.pendingValue as ISyntaxVisitor;
                    if (command != null) {
                        command.Compile(writer);
                    }
                }
                // The ParseBuffer's text "streamVal" names the emitted variable that holds the
                // captured output, and it is passed to Exec where the value parser would go.
                ParseBuffer streamValue = new ParseBuffer();
                streamValue.Text = "streamVal";
                writer.Write("String streamVal = Utilities.getString(memStream.toByteArray())").EndStatement();
                // This branch always calls RSBSetcKeyWord rather than className.
                writer.Write("RSBSetcKeyWord").Write(".Exec(")
                    .WriteArguments("RSBSetcKeyWord", new object[] { itemParser, attrState.Inner, streamValue, nsParser, copyFromParser })
                    .Write(", ").WriteContext().Write(")").EndStatement().Outdent();
                writer.Write("} finally {").NewLine().Indent();
                writer.WriteContext().Write(TransferPump.ReplaceText<string, string, string>(".setTemplateStream(", streamVar, ")", 'õ', 'þ')).EndStatement().Outdent();
                writer.Write("}").NewLine();
            } else if (valueParser != null) {
                writer.Write(className).Write(".Exec(")
                    .WriteArguments(className, new object[] { itemParser, attrState.Inner, valueParser, nsParser, copyFromParser })
                    .Write(", ").WriteContext().Write(")").EndStatement();
            }
        }
    }
    
    /// <summary>
    /// Set command that takes its value as raw code text instead of evaluating it.
    /// </summary>
    internal sealed class SetCodeTag : SetTag {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lhost">The parent host object</param>
        public SetCodeTag(XPathNode lhost) : 
                base(lhost) {
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item">item parameter</param>
        /// <param name="attr">attribute parameter</param>
        /// <param name="value">value parameter</param>
        /// <param name="ns">name space parameter</param>
        /// <param name="copyfrom">copy from parameter</param>
        public SetCodeTag(string item, string attr, string value, string ns, string copyfrom) : 
                base(item, attr, value, ns, copyfrom) {
        }
        
        /// <summary>
        /// Return tag name
        /// </summary>
        protected internal override string GetTagName() {
            // Makes error messages report rsb:setc.
            return "rsb:setc";
        }
        
        /// <summary>
        /// Gets the value at evaluation time.
        /// </summary>
        /// <parameter name="context">The executing environment.</parameter>
        protected internal override string GetValue(ScriptContext context) {
            // The context is not used: with no value setting, the host's text is returned as it
            // stands; otherwise the value parser itself is formatted as a string rather than
            // evaluated.
            string result = "";
            if (valueParser == null && this.host != null) {
                result = this.host.GetText();
            } else if (valueParser != null) {
                result = EdiHelpers.FormatAsString<object>(valueParser, '\u001C', 90);
            }
            return result;
        }
    }
    
    /// <summary>
    /// Runs a block of name=value lines as a series of set tags on one item.
    /// </summary>
    internal sealed class SetMultiTag : ISyntaxVisitor {
        
        /// <summary>
        /// The item setting, passed unchanged to every generated SetTag; when it is null, undotted
        /// lines act on PeekExtraItem.
        /// </summary>
        private string itemName;
        
        /// <summary>
        /// state.owner is the host node, state.text is its body text and state.prefix is the ns
        /// setting.
        /// </summary>
        private ElementWriterBase.ElementInfo state;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="host">The parent host object</param>
        public SetMultiTag(XPathNode host) {
            // The body text is read before the settings because it is the set code itself, not a
            // setting.
            state.owner = host;
            string item = null;
            string code = state.owner.GetText();
            string ns = null;
            ListCursor cursor = state.owner.Namespaces.GetIterator();
            while (cursor.HasNext()) {
                ServerEntry entry = (ServerEntry)cursor.Next();
                string name = entry.GetKey();
                string text = entry.GetExtra();
                // Only item and ns are accepted as settings; attr and value come from the lines
                // instead.
                if (TextHelper2.Matches<string, string>(name, "item", 158, 169)) {
                    item = text;
                } else if (TextHelper2.Matches<string, string>(name, "ns", 787, 804)) {
                    ns = text;
                } else {
                    throw new RsbScriptException("rsb:setm", TransferPump.ReplaceText<string, string, string>("Unknown attribute \"", name, "\".", 'ÿ', 'ô'), state.owner);
                }
            }
            this.Initialize(item, code, ns);
        }
        /// <summary>
        /// Set up the state of the tag
        /// </summary>
        private void Initialize(string item, string code, string ns) {
            this.itemName = item;
            this.state.text = code;
            this.state.prefix = ns;
        }
        /// <summary>
        /// evaluates the command
        /// </summary>
        /// <param name="context">The executing environment</param>
        public void WriteTo(ScriptContext context) {
            context.Finish();
            context.SetLevel(state.owner.Position);
            Execute(this, context);
        }
        /// <summary>
        /// the static version of WriteTo
        /// </summary>
        public static void Execute(SetMultiTag tag, ScriptContext context) {
            // The lines are parsed anew on every execution. Each SetTag runs through the static
            // Execute, which skips WriteTo's Finish and SetLevel, and the loop stops at the first
            // failure after earlier lines have already run.
            UntypedList tags = BuildSetTags(tag);
            try {
                for (int i = 0; i < tags.CountItems(); i++) {
                    SetTag.Execute((SetTag)tags.PeekAt(i), context);
                }
            } catch (RSBException ex) {
                // An RSBException from any line is rethrown under rsb:setm with the whole set code
                // and the original message.
                throw new RsbScriptException("rsb:setm", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Failed to execute set code: \"", tag.state.text, "\". Error: ", FileUtils.ExceptionMessage(ex), 'ȏ', 555), tag.state.owner);
            }
        }
        
        /// <summary>
        /// Builds one set command for each name=value line of the code.
        /// </summary>
        private static UntypedList BuildSetTags(SetMultiTag tag) {
            UntypedList tags = new UntypedList();
            string separator = "\n";
            // Lines are split on "\n" only; if the split result is not a string array, no tags are
            // built.
            string[] lines = FileUtils.SplitByString(tag.state.text, separator) as string[];
            if (lines != null) {
                for (int i = 0; i < lines.Length; i++) {
                    string line = lines[i];
                    // Empty lines are skipped.
                    if (FileUtils.IsNullOrEmpty(line)) {
                        continue;
                    }
                    int eq = SocketSupport.IndexOfChar<string>(line, '=', 226, 164);
                    // eq <= 0 rejects lines without '=' and lines that start with it, where the
                    // name would be empty. Only the first '=' splits the line, so "a=b=c" gives
                    // name a and value "b=c".
                    if (eq <= 0) {
                        throw new RsbScriptException("rsb:setm", TransferPump.ReplaceText<string, string, string>("Invalid set code: \"", line, "\".", 'ɻ', 'ɰ'), tag.state.owner);
                    }
                    string attr = EnumParser.TrimText<string>(TextCodec.Substring(line, 0, eq), 631, 637);
                    string value = EnumParser.TrimText<string>(TextCodec.TailOfString(line, eq + 1), 24, 18);
                    // A value opening with ''' may span lines: later raw lines are appended after
                    // a newline until the value ends with ''' or the lines run out, then the
                    // closing quotes are cut. For "a = '''x" followed by "y'''", value goes from
                    // "x" to "x\ny'''" to "x\ny". Appended lines are not trimmed, and i moves past
                    // them so they are not read as set code.
                    if (TextHelper2.Matches<string, string>(value, "'''", 339, 363)) {
                        value = TextCodec.TailOfString(value, 3);
                        while (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "'''", 271, 'Ē') && i < lines.Length - 1) {
                            value = TransferPump.ReplaceText<string, string, string>(value, separator, lines[++i], 'Å', 'Î');
                        }
                        if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "'''", 502, 'ǫ')) {
                            value = TextCodec.Substring(value, 0, EncodeStream.GetStringLength<string>(value, 609, 598) - 3);
                        }
                    } else if (TextHelper2.Matches<string, string>(value, "\"", 277, 301)) {
                        // A double-quoted value loses its opening quote, and loses the closing one
                        // only if present, so "\"abc" becomes abc.
                        value = TextCodec.TailOfString(value, 1);
                        if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "\"", 808, '̵')) {
                            value = TextCodec.Substring(value, 0, EncodeStream.GetStringLength<string>(value, 685, 666) - 1);
                        }
                    }
                    // Each line becomes a hostless SetTag with no copyfrom; because attr and value
                    // are always non-null, Initialize's checks pass and the value is evaluated by
                    // its parser.
                    tags.Add(new SetTag(tag.itemName, attr, value, tag.state.prefix, null));
                }
            }
            return tags;
        }
        /// <summary>
        /// Get variable and populate the source with it
        /// </summary>
        public void Compile(CodeWriter writer) {
            // Compiling repeats the line parsing; each hostless SetTag with a value parser emits
            // only a className.Exec call, without its own field reference.
            writer.WriteFieldReference(state.owner).NewLine();
            UntypedList tags = BuildSetTags(this);
            for (int i = 0; i < tags.CountItems(); i++) {
                ((SetTag)tags.PeekAt(i)).Compile(writer);
            }
        }
    }
}
