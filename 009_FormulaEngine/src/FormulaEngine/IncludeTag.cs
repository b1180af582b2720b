/*
 * Handles rsb:include. The constructor collects the file expression, the resolvelocal flag and the
 * language, and with resolvelocal set and no language it loads the target script at once.
 * IncludeInto later loads or reuses the parsed script and runs it inside the shared include stack.
 * A per-handler cache keyed by path holds both parsed scripts from LoadScript and raw file text
 * from ReadContent. Each loaded script's root is attached as a child of this node.
 */
using System;
using MelmeTro;


namespace FormulaEngine {
    internal sealed class IncludeTag : ElementHandlerBase {
        private XmlNode node;
        private FormatParser fileExpr;
        /// <summary>
        /// Entries are keyed by path and are never removed, so each path is read or parsed at most
        /// once per handler instance.
        /// </summary>
        private ObjectTable cache = new ObjectTable();
        private bool resolveLocal = false;
        private string language = null;
        public IncludeTag(XmlNode node) {
            this.node = node;
            ArrayListCursor cursor = this.node.attributes.CreateCursor();
            while (cursor.IsAtEnd()) {
                XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
                string name = attribute.GetLocalName();
                string value = attribute.GetValue();
                // "file" and "document" are matched as prefixes in any case, while "resolvelocal"
                // and "language" are matched as case-sensitive prefixes.
                if (name.ToLower().StartsWith("file") || name.ToLower().StartsWith("document")) {
                    fileExpr = new FormatParser(value, this.node);
                } else {
                    if (name.StartsWith("resolvelocal")) {
                        if (value.ToLower().Equals("true")) {
                            resolveLocal = true;
                        }
                    } else {
                        if (name.StartsWith("language")) {
                            language = value;
                        } else {
                            throw new LocatedScriptException("rsb:include", "Unknown attribute " + name + ".", this.node);
                        }
                    }
                }
            }
            // Setting a language requires a file expression whose text is not empty.
            if (!(language == null || (fileExpr != null && !fileExpr.ToString().Equals("")))) {
                throw new LocatedScriptException("rsb:include", "The file to be included must be specified when language is set.", this.node);
            }
            // With resolvelocal and no language, the script is parsed now without a context and
            // stored on the parent node's userData.
            if (resolveLocal && language == null && fileExpr != null) {
                ScriptElement script = this.LoadScript(null, fileExpr.ToString());
                this.node.GetParent().userData = script;
            }
        }
        public void IncludeInto(FeedContext context) {
            ScriptElement script;
            // When a language is set, this method does nothing.
            if (language == null) {
                // Deferred work is run and the position is set to this node's ordinal before the
                // included script starts, so its output follows what came before it.
                context.ExecuteDeferred();
                context.SetPosition(this.node.ordinal);
                script = fileExpr == null ? null : this.LoadScript(context, fileExpr.Evaluate(context));
                if (script != null) {
                    // This is a depth guard against scripts including each other: once 201 entries
                    // are on the stack, the next include throws instead of recursing further.
                    if (context.OutputOptions.IncludeStack.GetCount() > 200) {
                        throw new LocatedScriptException("rsb:include", "Unable to include file because scripts circular references.", this.node);
                    }
                    context.OutputOptions.IncludeStack.Push(script);
                    // The pop is in a finally block so the stack stays balanced even if the
                    // included script throws.
                    try {
                        script.Execute(context);
                    } finally {
                        context.OutputOptions.IncludeStack.Pop();
                    }
                }
            }
        }
        public string GetLanguage() {
            string result = language;
            return result;
        }
        public string ReadContent() {
            // The file name is resolved against the document's base path, and the cache key is
            // that resolved path.
            string path = RequestHelpers.ResolveRelativePath(null, this.node.document.basePath, fileExpr.ToString());
            if (cache.ContainsKey(path)) {
                string cached = (string)cache.Lookup(path);
                return cached;
            }
            string content = null;
            try {
                // A read failure is rethrown as a located error that carries the element's
                // position.
                content = RequestHelpers.ReadFileText((MelmeTro.RSBContext)null, path);
            } catch (MelmeTro.RSBException ex) {
                throw new LocatedScriptException("rsb:include", "Unable to read the file specified in include." + CodedException.GetExceptionMessage(ex), this.node);
            }
            cache.Exchange(path, content);
            return content;
        }
        private ScriptElement LoadScript(FeedContext context, string path) {
            string key, baseDirectory;
            ScriptParser parser;
            string fileName, directory;
            try {
                key = path;
                // The cache key is the path as passed in, before any resolution, so the same text
                // resolves and parses only once.
                if (cache.ContainsKey(key)) {
                    return ((ScriptParser)cache.Lookup(key)).Script;
                }
                // A null or empty path loads nothing, and the method returns null below.
                if (path != null && !path.Equals("")) {
                    baseDirectory = this.node.document.basePath;
                    // A path containing "~" goes through the context-based resolver; otherwise it
                    // is resolved relative to the document's base path, when one exists.
                    if (path.IndexOf("~") != -1) {
                        path = RequestHelpers.ResolvePath(context, path);
                    } else {
                        if (baseDirectory != null) {
                            path = RequestHelpers.ResolveRelativePath(context, baseDirectory, path);
                        }
                    }
                    fileName = path;
                    directory = RequestHelpers.GetDirectoryFullPath(path);
                    // With resolvelocal, nested relative paths resolve against this document's
                    // base directory instead of the included file's own directory.
                    if (resolveLocal) {
                        directory = baseDirectory;
                    }
                    parser = new ScriptParser(fileName, directory);
                    parser.ParseFile();
                    // The parsed root becomes a child of this node and points back to it as its
                    // parent.
                    this.node.AppendChild(parser.RootElement);
                    parser.RootElement.SetParent(this.node);
                    cache.Exchange(key, parser);
                    return parser.Script;
                }
            } catch (System.Exception ex) {
                // Any failure, parse errors included, is wrapped with the path that was being
                // loaded.
                throw new LocatedScriptException("rsb:include", "Could not include file " + path + ". " + CodedException.GetExceptionMessage(ex), this.node);
            }
            return null;
        }
        public string GetKey() {
            string key = "";
            return key;
        }

    }



}
