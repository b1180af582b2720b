/*
 * Maps a parsed script node to the handler object for its keyword and attaches the handler to the
 * node. The node's name must carry the "rsb:" prefix, while the keyword itself is taken from the
 * node's GetNamespaceUri and matched without regard to case; several handlers answer to more than
 * one spelling. The new handler is stored in the node's userData, which also marks the node as
 * done, so a second call for the same node returns null. When the parent node's handler is
 * conditional, the node is registered with it as a child.
 */
namespace FormulaEngine {
    using System;

    internal sealed class KeywordFactory {
        /// <summary>
        /// To be registered with a conditional parent, the node's parent must already have its
        /// handler in userData when this runs.
        /// </summary>
        public static ElementHandlerBase CreateHandler(XmlNode node) {
            ElementHandlerBase handler = null;
            // The keyword text is the node's namespace URI value, not its name; the name is
            // checked below only for the "rsb:" prefix.
            String keyword = node.GetNamespaceUri();
            // A node that already carries a handler yields null rather than that handler, so
            // callers that need it read userData instead. This lets a handler's constructor call
            // CreateHandler on its parent without creating a second handler.
            bool match = node.userData != null;
            if (match) {
                return null;
            }

            // Names without the "rsb:" prefix are rejected with an rsb:parse error that quotes the
            // full node name.
            match = node.GetName().StartsWith("rsb:");
            if (match) {
                // Each test uses EqualsIgnoreCase, so "INFO", "Info" and "info" all give an
                // InfoDirective. The tests run in sequence until one matches; since no keyword
                // appears twice, their order decides only how many comparisons are made, not which
                // handler is chosen.
                match = TextHelper.EqualsIgnoreCase(keyword, "info");
                if (match) {
                    handler = new InfoDirective(node);
                }
                else {
                    match = TextHelper.EqualsIgnoreCase(keyword, "set");
                    if (match) {
                        handler = new SetRule(node);
                    }
                    else {
                        match = TextHelper.EqualsIgnoreCase(keyword, "call");
                        if (match) {
                            // RsbCallElement is one of the two parent handlers that "last"
                            // accepts; the other is Enumeration.
                            handler = new RsbCallElement(node);
                        }
                        else {
                            match = TextHelper.EqualsIgnoreCase(keyword, "check");
                            if (match) {
                                handler = new CheckTag(node);
                            }
                            else {
                                match = TextHelper.EqualsIgnoreCase(keyword, "enum");
                                if (match) {
                                    handler = new Enumeration(node);
                                }
                                else {
                                    match = TextHelper.EqualsIgnoreCase(keyword, "first");
                                    if (match) {
                                        handler = new FirstElement(node);
                                    }
                                    else {
                                        match = TextHelper.EqualsIgnoreCase(keyword, "last");
                                        if (match) {
                                            // LastTagHandler's constructor builds its parent's
                                            // handler first and requires a call or enum handler,
                                            // so a misplaced "last" fails during this call.
                                            handler = new LastTagHandler(node);
                                        }
                                        else {
                                            match = TextHelper.EqualsIgnoreCase(keyword, "unset");
                                            if (match) {
                                                handler = new UnsetRule(node);
                                            }
                                            else {
                                                match = TextHelper.EqualsIgnoreCase(keyword, "restrict");
                                                if (match) {
                                                    handler = new RestrictHandler(node);
                                                }
                                                else {
                                                    match = TextHelper.EqualsIgnoreCase(keyword, "include");
                                                    if (match) {
                                                        handler = new IncludeTag(node);
                                                    }
                                                    else {
                                                        match = TextHelper.EqualsIgnoreCase(keyword, "map");
                                                        if (match) {
                                                            handler = new MapRule(node);
                                                        }
                                                        else {
                                                            match = TextHelper.EqualsIgnoreCase(keyword, "cache");
                                                            if (match) {
                                                                // CacheElement is the type the resource templates
                                                                // get back from the script's GetCache when they
                                                                // decide whether to collect records for caching.
                                                                handler = new CacheElement(node);
                                                            }
                                                            else {
                                                                // "select" and "switch" are two spellings of one
                                                                // construct: both give a SelectRule, so scripts may
                                                                // use either.
                                                                match = TextHelper.EqualsIgnoreCase(keyword, "select") || TextHelper.EqualsIgnoreCase(keyword, "switch");
                                                                if (match) {
                                                                    handler = new SelectRule(node);
                                                                }
                                                                else {
                                                                    // This factory puts no nesting rule on "case"; it
                                                                    // only creates the handler, and any registration
                                                                    // with an enclosing conditional happens after the
                                                                    // chain.
                                                                    match = TextHelper.EqualsIgnoreCase(keyword, "case");
                                                                    if (match) {
                                                                        handler = new CaseRule(node);
                                                                    }
                                                                    else {
                                                                        match = TextHelper.EqualsIgnoreCase(keyword, "render");
                                                                        if (match) {
                                                                            handler = new RenderHandler(node);
                                                                        }
                                                                        else {
                                                                            // Like "case", "else" is created without checking
                                                                            // where it sits; if the parent's handler is an
                                                                            // IConditional, the node is added to it below.
                                                                            match = TextHelper.EqualsIgnoreCase(keyword, "else");
                                                                            if (match) {
                                                                                handler = new ElseElement(node);
                                                                            }
                                                                            else {
                                                                                // "equal" and "equals" both give an EqualsTag.
                                                                                match = TextHelper.EqualsIgnoreCase(keyword, "equal") || TextHelper.EqualsIgnoreCase(keyword, "equals");
                                                                                if (match) {
                                                                                    handler = new EqualsTag(node);
                                                                                }
                                                                                else {
                                                                                    // Three spellings, "exist", "exists" and "notnull",
                                                                                    // share NotNullTag.
                                                                                    match = TextHelper.EqualsIgnoreCase(keyword, "exist") || TextHelper.EqualsIgnoreCase(keyword, "exists") || TextHelper.EqualsIgnoreCase(keyword, "notnull");
                                                                                    if (match) {
                                                                                        handler = new NotNullTag(node);
                                                                                    }
                                                                                    else {
                                                                                        // The negated forms "notexist", "notexists" and
                                                                                        // "null" share NullTag, mirroring the three
                                                                                        // spellings above.
                                                                                        match = TextHelper.EqualsIgnoreCase(keyword, "notexist") || TextHelper.EqualsIgnoreCase(keyword, "notexists") || TextHelper.EqualsIgnoreCase(keyword, "null");
                                                                                        if (match) {
                                                                                            handler = new NullTag(node);
                                                                                        }
                                                                                        else {
                                                                                            // "notequal" and "notequals" share NotEqualsTag,
                                                                                            // matching the two spellings accepted for equality.
                                                                                            match = TextHelper.EqualsIgnoreCase(keyword, "notequal") || TextHelper.EqualsIgnoreCase(keyword, "notequals");
                                                                                            if (match) {
                                                                                                handler = new NotEqualsTag(node);
                                                                                            }
                                                                                            else {
                                                                                                match = TextHelper.EqualsIgnoreCase(keyword, "throw");
                                                                                                if (match) {
                                                                                                    handler = new ThrowRule(node);
                                                                                                }
                                                                                                else {
                                                                                                    match = TextHelper.EqualsIgnoreCase(keyword, "finally");
                                                                                                    if (match) {
                                                                                                        handler = new FinallyElement(node);
                                                                                                    }
                                                                                                    else {
                                                                                                        match = TextHelper.EqualsIgnoreCase(keyword, "pipe");
                                                                                                        if (match) {
                                                                                                            // The "pipe" keyword still parses and gets a
                                                                                                            // DeprecatedPipeRule, so scripts that use it are not
                                                                                                            // rejected here.
                                                                                                            handler = new DeprecatedPipeRule(node);
                                                                                                        }
                                                                                                        else {
                                                                                                            // "try", "catch" and "finally" are each created on
                                                                                                            // their own; nothing here links a catch or finally
                                                                                                            // to its try beyond the conditional registration
                                                                                                            // below.
                                                                                                            match = TextHelper.EqualsIgnoreCase(keyword, "try");
                                                                                                            if (match) {
                                                                                                                handler = new TryRule(node);
                                                                                                            }
                                                                                                            else {
                                                                                                                match = TextHelper.EqualsIgnoreCase(keyword, "print");
                                                                                                                if (match) {
                                                                                                                    handler = new PrintRule(node);
                                                                                                                }
                                                                                                                else {
                                                                                                                    match = TextHelper.EqualsIgnoreCase(keyword, "catch");
                                                                                                                    if (match) {
                                                                                                                        handler = new CatchElement(node);
                                                                                                                    }
                                                                                                                    else {
                                                                                                                        match = TextHelper.EqualsIgnoreCase(keyword, "break");
                                                                                                                        if (match) {
                                                                                                                            // "break" and "continue" are likewise created
                                                                                                                            // without checking for an enclosing loop.
                                                                                                                            handler = new BreakElement(node);
                                                                                                                        }
                                                                                                                        else {
                                                                                                                            match = TextHelper.EqualsIgnoreCase(keyword, "push");
                                                                                                                            if (match) {
                                                                                                                                handler = new PushHandler(node);
                                                                                                                            }
                                                                                                                            else {
                                                                                                                                match = TextHelper.EqualsIgnoreCase(keyword, "match");
                                                                                                                                if (match) {
                                                                                                                                    handler = new MatchRule(node);
                                                                                                                                }
                                                                                                                                else {
                                                                                                                                    match = TextHelper.EqualsIgnoreCase(keyword, "continue");
                                                                                                                                    if (match) {
                                                                                                                                        handler = new ContinueStatement(node);
                                                                                                                                    }
                                                                                                                                    else {
                                                                                                                                        match = TextHelper.EqualsIgnoreCase(keyword, "default");
                                                                                                                                        if (match) {
                                                                                                                                            // "default" gets its own DefaultRule, separate from
                                                                                                                                            // "case" and "else".
                                                                                                                                            handler = new DefaultRule(node);
                                                                                                                                        }
                                                                                                                                        else {
                                                                                                                                            match = TextHelper.EqualsIgnoreCase(keyword, "script");
                                                                                                                                            if (match) {
                                                                                                                                                // ScriptElement is the type JsonTableWriter expects
                                                                                                                                                // on top of the script stack when it looks up the
                                                                                                                                                // operation for its columns.
                                                                                                                                                handler = new ScriptElement(node);
                                                                                                                                            }
                                                                                                                                            else {
                                                                                                                                                match = TextHelper.EqualsIgnoreCase(keyword, "sign");
                                                                                                                                                if (match) {
                                                                                                                                                    // The keyword and the class name differ here: "sign"
                                                                                                                                                    // creates a ParameterRule.
                                                                                                                                                    handler = new ParameterRule(node);
                                                                                                                                                }
                                                                                                                                                else {
                                                                                                                                                    match = TextHelper.EqualsIgnoreCase(keyword, "connector");
                                                                                                                                                    if (match) {
                                                                                                                                                        handler = new ConnectorElement(node);
                                                                                                                                                    }
                                                                                                                                                    else {
                                                                                                                                                        match = TextHelper.EqualsIgnoreCase(keyword, "import");
                                                                                                                                                        if (match) {
                                                                                                                                                            handler = new ImportTag(node);
                                                                                                                                                        }
                                                                                                                                                        else {
                                                                                                                                                            // A node with the "rsb:" prefix but an unknown
                                                                                                                                                            // keyword fails here with an rsb:parse error that
                                                                                                                                                            // quotes the keyword, not the node name. The node
                                                                                                                                                            // keeps no handler, so a later call tries again.
                                                                                                                                                            throw new LocatedScriptException("rsb:parse", "Could not recognize the keyword '" + keyword + "'. Please verify the keyword name.", node);
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The handler is stored only after its constructor returns, so that constructor
                // cannot find itself in this node's userData, and a constructor that throws leaves
                // userData empty.
                node.userData = handler;
                // Registration needs the parent's handler to exist already; if the parent has not
                // been processed, it is not seen as a conditional here and the child is not added
                // to it.
                bool conditional = node.GetParent() != null && node.GetParent().userData is IConditional;
                if (conditional) {
                    ((IConditional) node.GetParent().userData).AddChild(node);
                }
            }
            else {
                throw new LocatedScriptException("rsb:parse", "Could not recognize the keyword '" + node.GetName() + "'. Please verify the keyword name.", node);
            }

            // Returns the new handler; null comes back only for a node that already had one.
            return handler;
        }

    
}

	}
