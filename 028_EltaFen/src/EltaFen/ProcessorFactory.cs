/*
 * Turns a parsed rsb: element into its processor object. CreateProcessor checks the prefix, then
 * compares the node's source text against a fixed chain of keywords, and the first match picks the
 * class. Unknown keywords fall back to a shared map handled by CommandBinder, and anything else
 * throws. The result is stored in node.tag and handed through qB to the parent's processor when
 * that is an IExecutable. Because an existing tag makes the method return at once, callers such as
 * the LastProcessor constructor can call it on a node that may already be built.
 */
namespace EltaFen {
    using MelmeTro;
    internal sealed class ProcessorFactory {
        /// <summary>
        /// Null is returned only when the node already has a tag, since every branch below either
        /// builds a processor or throws. A constructor that throws leaves node.tag null and
        /// registers nothing with the parent, so a later call on the same node runs the whole chain
        /// again.
        /// </summary>
        public static ExecutableNode CreateProcessor(ConfigNode node) {
            ExecutableNode processor = null;
            // The keyword tests use GetSourceText, while the prefix check uses GetLocalName. The
            // two unrecognized-keyword errors differ the same way: the first quotes the local name
            // and the last quotes the source text.
            System.ICloneable keyword = node.GetSourceText();
            // Only the push branch uses this, to record whether an op attribute was seen.
            bool hasOperation;
            // The caller gets null here, not the existing processor, so code that needs the
            // processor must read node.tag itself.
            bool matched = (null != node.tag);
            if (matched == true) {
                return null;
            }
            // An element whose local name lacks the "rsb:" prefix is rejected before any keyword
            // test, so the shared map at the end never sees it.
            matched = (CertificateCodec2.StartsWithText<string, string>(node.GetLocalName(), "rsb:", 264, 262) == true);
            if (matched == false) {
                throw new LocatedRsbException("rsb:parse", "Could not recognize the keyword '" + node.GetLocalName() + "'. Please verify the keyword name.", node);
            }
            // Tests run top to bottom, and each one compares the whole word. So "set" does not
            // capture "setc" or "setm", and reordering only changes how many comparisons a keyword
            // costs. "info" is tested first and costs one.
            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "info") == true);
            if (matched == true) {
                processor = new InfoKeyword(node);
            }
            else {
                // "set", "setc" and "setm" are the second, third and fourth comparisons, and each
                // maps to its own class.
                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "set") == true);
                if (matched == true) {
                    processor = new SetNode(node);
                }
                else {
                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "setc") == true);
                    if (matched == true) {
                        processor = new SetCopyNode(node);
                    }
                    else {
                        matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "setm") == true);
                        if (matched == true) {
                            processor = new SetCommand(node);
                        }
                        else {
                            // "call", the fifth test, builds a CallKeyword. That is one of the two
                            // parent kinds LastProcessor accepts, and a push element with an op
                            // attribute builds the same class further down.
                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "call") == true);
                            if (matched == true) {
                                processor = new CallKeyword(node);
                            }
                            else {
                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "check") == true);
                                if (matched == true) {
                                    processor = new CheckTag(node);
                                }
                                else {
                                    // "enum", the seventh test, builds the other parent kind
                                    // LastProcessor accepts.
                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "enum") == true);
                                    if (matched == true) {
                                        processor = new EnumKeyword(node);
                                    }
                                    else {
                                        // "first" is the eighth comparison and sits directly
                                        // before "last".
                                        matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "first") == true);
                                        if (matched == true) {
                                            processor = new FirstElement(node);
                                        }
                                        else {
                                            // "last" is the ninth comparison. Its constructor
                                            // calls this factory for the parent, so a parent not
                                            // yet built gets its processor, and is registered with
                                            // its own parent, before the type check runs.
                                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "last") == true);
                                            if (matched == true) {
                                                processor = new LastProcessor(node);
                                            }
                                            else {
                                                // "unset" and "restrict" are the tenth and eleventh
                                                // comparisons.
                                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "unset") == true);
                                                if (matched == true) {
                                                    processor = new UnsetElement(node);
                                                }
                                                else {
                                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "restrict") == true);
                                                    if (matched == true) {
                                                        processor = new RestrictBlock(node);
                                                    }
                                                    else {
                                                        // "include" and "includec" map to different classes.
                                                        // Because each test is exact, the shorter word
                                                        // placed first does not capture the longer one.
                                                        matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "include") == true);
                                                        if (matched == true) {
                                                            processor = new IncludeTag(node);
                                                        }
                                                        else {
                                                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "includec") == true);
                                                            if (matched == true) {
                                                                processor = new IncludeCompiledTag(node);
                                                            }
                                                            else {
                                                                // "map" and "cache" are the fourteenth and fifteenth
                                                                // comparisons.
                                                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "map") == true);
                                                                if (matched == true) {
                                                                    processor = new MapElement(node);
                                                                }
                                                                else {
                                                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "cache") == true);
                                                                    if (matched == true) {
                                                                        processor = new CacheElement(node);
                                                                    }
                                                                    else {
                                                                        // Some keywords have aliases that share one class:
                                                                        // select/switch, equal/equals, exist/exists/notnull,
                                                                        // notexist/notexists/null, notequal/notequals and
                                                                        // validate/assert. An alias is tried only after the
                                                                        // previous spelling fails, so "switch" costs
                                                                        // seventeen comparisons.
                                                                        matched = ByteConverter.EqualsIgnoreCase((string) keyword, "select") == true;
                                                                        if (matched == false) {
                                                                            matched = ByteConverter.EqualsIgnoreCase((string) keyword, "switch") == true;
                                                                        }
                                                                        if (matched == true) {
                                                                            processor = new SelectNode(node);
                                                                        }
                                                                        else {
                                                                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "case") == true);
                                                                            if (matched == true) {
                                                                                processor = new CaseKeyWord(node);
                                                                            }
                                                                            else {
                                                                                // "render" and "else" are the nineteenth and
                                                                                // twentieth comparisons.
                                                                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "render") == true);
                                                                                if (matched == true) {
                                                                                    processor = new RenderKeyword(node);
                                                                                }
                                                                                else {
                                                                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "else") == true);
                                                                                    if (matched == true) {
                                                                                        processor = new ElseElement(node);
                                                                                    }
                                                                                    else {
                                                                                        matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "equal") == true);
                                                                                        if (matched == false) {
                                                                                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "equals") == true);
                                                                                        }
                                                                                        if (matched == true) {
                                                                                            processor = new EqualsTag(node);
                                                                                        }
                                                                                        else {
                                                                                            // Three spellings reach NotNullTag. The bare word
                                                                                            // "null" belongs to the NullTag group below,
                                                                                            // alongside "notexist" and "notexists".
                                                                                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "exist") == true);
                                                                                            if (matched == false) {
                                                                                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "exists") == true);
                                                                                            }
                                                                                            if (matched == false) {
                                                                                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "notnull") == true);
                                                                                            }
                                                                                            if (matched == true) {
                                                                                                processor = new NotNullTag(node);
                                                                                            }
                                                                                            else {
                                                                                                // "notexist", "notexists" and "null" are the
                                                                                                // twenty-sixth, twenty-seventh and twenty-eighth
                                                                                                // comparisons.
                                                                                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "notexist") == true);
                                                                                                if (matched == false) {
                                                                                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "notexists") == true);
                                                                                                }
                                                                                                if (matched == false) {
                                                                                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "null") == true);
                                                                                                }
                                                                                                if (matched == true) {
                                                                                                    processor = new NullTag(node);
                                                                                                }
                                                                                                else {
                                                                                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "notequal") == true);
                                                                                                    if (matched == false) {
                                                                                                        matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "notequals") == true);
                                                                                                    }
                                                                                                    if (matched == true) {
                                                                                                        processor = new NotEqualsTag(node);
                                                                                                    }
                                                                                                    else {
                                                                                                        // "if" is the thirty-first comparison, reached only
                                                                                                        // after all the equality and existence tags fail.
                                                                                                        matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "if") == true);
                                                                                                        if (matched == true) {
                                                                                                            processor = new IfKeyWord(node);
                                                                                                        }
                                                                                                        else {
                                                                                                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "throw") == true);
                                                                                                            if (matched == true) {
                                                                                                                processor = new ThrowElement(node);
                                                                                                            }
                                                                                                            else {
                                                                                                                // "finally", "try" and "catch" are not adjacent,
                                                                                                                // because "print" sits between "try" and "catch".
                                                                                                                // With exact tests, this affects only the comparison
                                                                                                                // counts of 33, 34 and 36.
                                                                                                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "finally") == true);
                                                                                                                if (matched == true) {
                                                                                                                    processor = new FinallyElement(node);
                                                                                                                }
                                                                                                                else {
                                                                                                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "try") == true);
                                                                                                                    if (matched == true) {
                                                                                                                        processor = new TryElement(node);
                                                                                                                    }
                                                                                                                    else {
                                                                                                                        matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "print") == true);
                                                                                                                        if (matched == true) {
                                                                                                                            processor = new PrintStatement(node);
                                                                                                                        }
                                                                                                                        else {
                                                                                                                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "catch") == true);
                                                                                                                            if (matched == true) {
                                                                                                                                processor = new CatchKeyWord(node);
                                                                                                                            }
                                                                                                                            else {
                                                                                                                                // "break" is the thirty-seventh test, and "continue"
                                                                                                                                // comes three tests later.
                                                                                                                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "break") == true);
                                                                                                                                if (matched == true) {
                                                                                                                                    processor = new BreakStatement(node);
                                                                                                                                }
                                                                                                                                else {
                                                                                                                                    // "push", at thirty-eight comparisons, is the only
                                                                                                                                    // keyword whose class depends on the node's
                                                                                                                                    // attributes and not on the word alone.
                                                                                                                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "push") == true);
                                                                                                                                    if (matched == true) {
                                                                                                                                        {
                                                                                                                                            hasOperation = false;
                                                                                                                                            {
                                                                                                                                                // The bindings are scanned in order, and the scan
                                                                                                                                                // stops at the first attribute whose lowercased name
                                                                                                                                                // begins with "op". For example, "Operation" becomes
                                                                                                                                                // "operation" and matches, while "output" fails on
                                                                                                                                                // its second letter. Empty bindings leave
                                                                                                                                                // hasOperation false.
                                                                                                                                                object cursor;
                                                                                                                                                cursor = node.bindings.i();
                                                                                                                                                while (((ListCursor) cursor).HasNext() == true) {
                                                                                                                                                    object attribute;
                                                                                                                                                    object attributeName;
                                                                                                                                                    attribute = ((Cookie) ((ListCursor) cursor).Next());
                                                                                                                                                    attributeName = ((Cookie) attribute).GetName();
                                                                                                                                                    matched = (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(((string) attributeName), 134, 187), "op", 396, 386) == true);
                                                                                                                                                    if (matched == true) {
                                                                                                                                                        {
                                                                                                                                                            hasOperation = true;
                                                                                                                                                        }
                                                                                                                                                        break;
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                            matched = hasOperation == true;
                                                                                                                                            // With an op attribute the element becomes a
                                                                                                                                            // CallKeyword with SetSavedFlag(true), so it also
                                                                                                                                            // passes LastProcessor's parent check. Without one
                                                                                                                                            // it becomes a PushElement.
                                                                                                                                            if (matched == true) {
                                                                                                                                                {
                                                                                                                                                    {
                                                                                                                                                        object call;
                                                                                                                                                        call = ((CallKeyword) new CallKeyword(node));
                                                                                                                                                        ((CallKeyword) call).SetSavedFlag(true);
                                                                                                                                                        processor = ((CallKeyword) call);
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                            else {
                                                                                                                                                {
                                                                                                                                                    processor = new PushElement(node);
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                    else {
                                                                                                                                        matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "match") == true);
                                                                                                                                        if (matched == true) {
                                                                                                                                            {
                                                                                                                                                processor = new MatchElement(node);
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                        else {
                                                                                                                                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "continue") == true);
                                                                                                                                            if (matched == true) {
                                                                                                                                                {
                                                                                                                                                    processor = new ContinueStatement(node);
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                            else {
                                                                                                                                                // "match", "continue" and "default" are the
                                                                                                                                                // thirty-ninth to forty-first comparisons.
                                                                                                                                                matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "default") == true);
                                                                                                                                                if (matched == true) {
                                                                                                                                                    {
                                                                                                                                                        processor = new DefaultSelectNode(node);
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                                else {
                                                                                                                                                    // "script" is the only keyword here that produces a
                                                                                                                                                    // TemplateResult, the type JsonpWriter casts the
                                                                                                                                                    // options' m() result to when it picks an
                                                                                                                                                    // OperationInfo.
                                                                                                                                                    matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "script") == true);
                                                                                                                                                    if (matched == true) {
                                                                                                                                                        {
                                                                                                                                                            processor = new TemplateResult(node);
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                    else {
                                                                                                                                                        // "validate" and "assert" are the last literal
                                                                                                                                                        // tests, so an unknown keyword passes through all
                                                                                                                                                        // forty-four comparisons before reaching the shared
                                                                                                                                                        // map.
                                                                                                                                                        matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "validate") == true);
                                                                                                                                                        if (matched == false) {
                                                                                                                                                            matched = (ByteConverter.EqualsIgnoreCase((string) keyword, "assert") == true);
                                                                                                                                                        }
                                                                                                                                                        if (matched == true) {
                                                                                                                                                            {
                                                                                                                                                                processor = new ValidateElement(node);
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                        else {
                                                                                                                                                            // Keywords outside the fixed list are accepted when
                                                                                                                                                            // they are a key in SolviTiaor.GetSharedMap(), and
                                                                                                                                                            // all of them go to CommandBinder. A keyword found
                                                                                                                                                            // both in the list and in the map takes the list's
                                                                                                                                                            // class, since the map is checked last.
                                                                                                                                                            matched = AesDecryptStream.TableHasKey<object, System.Collections.Hashtable>(SolviTiaor.GetSharedMap(), (string) keyword, '\u008C', 167);
                                                                                                                                                            if (matched == true) {
                                                                                                                                                                {
                                                                                                                                                                    processor = new CommandBinder(node);
                                                                                                                                                                }
                                                                                                                                                            }
                                                                                                                                                            else {
                                                                                                                                                                {
                                                                                                                                                                    // This message quotes the source text, while the
                                                                                                                                                                    // prefix error near the top quotes the local name.
                                                                                                                                                                    throw new LocatedRsbException("rsb:parse", AttributeEncoder.JoinText<string, string, string>("Could not recognize the keyword '", ((string) keyword), "'. Please verify the keyword name.", '_', 9), node);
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
                    }
                }
            }
            // The tag is set only after the constructor returns, so the node's own tag is still
            // null while the constructor runs. LastProcessor's constructor therefore checks its
            // parent's tag, never its own.
            node.tag = processor;
            // A child is registered only when its parent already has a processor that is an
            // IExecutable. A parent with no processor yet, or with one of another kind, does not
            // get this child through qB.
            matched = ((null != node.GetParent()) && (node.GetParent().tag is IExecutable));
            if (matched == true) {
                ((IExecutable) node.GetParent().tag).qB(node);
            }
            return processor;
        }
    }
}
