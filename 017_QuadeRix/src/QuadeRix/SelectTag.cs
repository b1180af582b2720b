/*
 * Interprets an rsb:select tag. The host-node constructor reads exactly one of the value or attr
 * settings into a FormatParser, AttachChild pulls a default-case child out of the host and keeps
 * it aside, and WriteTo evaluates the selector and runs the matching case children in order.
 * Compile writes the same logic as source text that calls RSBSelectKeyWord.Exec, with a flag
 * variable that tracks whether any case ran when a default exists. Evaluate is the shared step
 * that turns the selector into a string, either directly or by reading an attribute from an item
 * in the context.
 */
namespace QuadeRix {
    using System;
    using MelmeTro;

    /// <summary>
    /// rsb:select - The rsb:select directive evaluates the attribute or the value
    ///  and executes the matching rsb:case children, or the default case if none matched.
    /// </summary>
    /// <attributes>
    /// <attribute name= "attr" value= "" description= "Attribute name" />
    /// <attribute name= "value" value= "" description= "Attribute value, for evaluation." />
    /// </attributes>
    internal sealed class SelectTag : ISyntaxVisitor, INodeVisitor {
        internal static int o<T0>(T0 request, byte[] buffer, int size, int key1, int key2) where T0 : System.Web.HttpWorkerRequest { return request.ReadEntityBody(buffer, size); }
        
        /// <summary>
        /// Parser for the value setting; after the host constructor, exactly one of this and
        /// attrParser is non-null.
        /// </summary>
        private FormatParser valueParser;
        
        /// <summary>
        /// Parser for the attr setting, which Evaluate splits at its first dot into an item name
        /// and an attribute name.
        /// </summary>
        private FormatParser attrParser;
        
        /// <summary>
        /// Set by AttachChild; stays null when the select has no default child, in which case an
        /// unmatched value runs nothing.
        /// </summary>
        private DefaultCaseElement defaultCase;
        
        /// <summary>
        /// Holds the host node in its Reader; WriteTo, AttachChild and Compile all reach the host's
        /// children through it.
        /// </summary>
        private RsaTokenKeyReader.RsaTokenState hostState = new RsaTokenKeyReader.RsaTokenState();
        /// <summary>
        /// SelectCmd New Constructor
        /// </summary>
        /// <param name="lhost">The parent host object</param>
        public SelectTag(XPathNode lhost) {
            // The host is stored before the loop because each parser and each error message is
            // built with it.
            hostState.Reader = lhost;
            ListCursor cursor = hostState.Reader.Namespaces.GetIterator();
            while (cursor.HasNext()) {
                ServerEntry entry = (ServerEntry)cursor.Next();
                string name = entry.GetKey();
                string text = entry.GetExtra();
                if (TextCodec.EqualsIgnoreCase(name, "value")) {
                    valueParser = new FormatParser(text, hostState.Reader);
                } else if (TextCodec.EqualsIgnoreCase(name, "attr")) {
                    attrParser = new FormatParser(text, hostState.Reader);
                } else {
                    // Any setting other than value or attr stops construction with an error that
                    // names the setting.
                    throw new RsbScriptException("rsb:select", TransferPump.ReplaceText<string, string, string>("Unknown attribute ", name, ".", 'Ͼ', 'ϵ'), hostState.Reader);
                }
            }
            // Together the two checks require exactly one selector source: neither and both are
            // rejected.
            if (valueParser == null && attrParser == null) {
                throw new RsbScriptException("rsb:select", "The parameter value OR attr must be specified for rsb:select.", hostState.Reader);
            }
            if (valueParser != null && attrParser != null) {
                throw new RsbScriptException("rsb:select", "Both value OR attr cannot be specified for rsb:select.", hostState.Reader);
            }
        }
        
        /// <summary>
        /// Evaluate the SelectCmd command.
        /// </summary>
        /// <remarks>
        /// If the evaluated value is null, only the default case can run.
        /// </remarks>
        /// <param name="context">The executing environment.</param>
        public void WriteTo(ScriptContext context) {
            // Stays false unless a matching case has run; the default case depends on it.
            bool matched = false;
            // Finish and SetLevel at the host position run before the selector is evaluated, the
            // same opening the set tags use.
            context.Finish();
            context.SetLevel(hostState.Reader.Position);
            string selectValue = Evaluate(this, context);
            // A BreakOutsideLoopException from any case or from the default quietly ends the whole
            // select.
            try {
                if (selectValue != null) {
                    // Scans every child of the host in order and runs each case whose Matches
                    // returns true; the loop does not stop at the first match, so two matching
                    // cases both run. Default children are not seen here because AttachChild
                    // removed them.
                    ListCursor cursor = ((UntypedList)hostState.Reader.CollectNodes()).GetIterator();
                    while (cursor.HasNext()) {
                        XPathNode child = (XPathNode)cursor.Next();
                        CaseStatement caseStatement = child.pendingValue as CaseStatement;
                        if (caseStatement != null && caseStatement.Matches(selectValue, context)) {
                            // A BreakException ends only the current case, and the scan continues
                            // with the next child; the finally marks matched even when the case
                            // throws, though other exceptions still propagate.
                            try {
                                caseStatement.WriteTo(context);
                            } catch (BreakException) {
                            } finally {
                                matched = true;
                            }
                        }
                    }
                }
                // The default runs when the selector is null or when no case matched.
                if (!matched && defaultCase != null) {
                    defaultCase.WriteTo(context);
                }
            } catch (BreakOutsideLoopException) {
            }
        }
        
        /// <summary>
        /// Gets the string at evaluation time.
        /// </summary>
        /// <parameter name="tag">This SelectCmd.</parameter>
        /// <parameter name="context">The executing environment.</parameter>
        /// <returns></returns>
        public static string Evaluate(SelectTag tag, ScriptContext context) {
            // With value, the parser result is returned as is. With attr, "order.total" reads
            // attribute total from the item CreateItem("order") returns, while "total" has no dot,
            // so dot + 1 is 0 and the whole text is read from the primary item.
            string result;
            if (tag.valueParser != null) {
                result = tag.valueParser.EvaluateRequired(context);
            } else {
                string attr = tag.attrParser.EvaluateRequired(context);
                int dot = SocketSupport.IndexOfChar<string>(attr, '.', 127, 57);
                ChannelInfo item;
                if (dot != -1) {
                    item = context.CreateItem(TextCodec.Substring(attr, 0, dot));
                } else {
                    item = context.PeekPrimaryItem();
                }
                result = item.GetAttribute(TextCodec.TailOfString(attr, dot + 1));
            }
            return result;
        }
        
        /// <summary>
        /// Allows the command to encapsulate child commands.
        /// </summary>
        /// <remarks>
        /// A default case child is detached from the host and kept as the default case.
        /// </remarks>
        /// <param name="child"></param>
        public void AttachChild(XPathNode child) {
            // Only default-case children are detached; other children stay on the host for WriteTo
            // and Compile to scan. A second default child replaces the first as defaultCase, and
            // both are removed.
            if (child.pendingValue is DefaultCaseElement) {
                hostState.Reader.RemoveChild(child);
                defaultCase = (DefaultCaseElement)child.pendingValue;
            }
        }
        
        /// <summary>
        /// SelectCmd Constructor.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="attr">attribute</param>
        public SelectTag(string value, string attr) {
            // Builds parsers without a host node and does none of the host constructor's checks,
            // so either parser, both or neither may be set.
            if (value != null) {
                valueParser = new FormatParser(value, (XPathNode)null);
            }
            if (attr != null) {
                attrParser = new FormatParser(attr, (XPathNode)null);
            }
        }
        
        /// <summary>
        /// Get variable and populate the source with it
        /// </summary>
        public void Compile(CodeWriter writer) {
            // The field reference is written only when a host exists.
            if (hostState.Reader != null) {
                writer.WriteFieldReference(hostState.Reader).NewLine();
            }
            string matchedVar = null;
            // The flag variable is declared only when there is a default; otherwise matchedVar
            // stays null and is passed to each EmitCase call as null.
            if (defaultCase != null) {
                matchedVar = writer.NextUniqueName("boolean");
                writer.WriteFormat("boolean {0} = false", new string[] { matchedVar }).EndStatement();
            }
            // The emitted call passes both parsers, one of which is normally null, plus the
            // context, and stores the selector in a uniquely named String variable.
            string valueVar = writer.NextUniqueName("String");
            writer.Write("String ").Write(valueVar).Write(" = RSBSelectKeyWord.Exec(")
                .WriteArguments("RSBSelectKeyWord", new object[] { valueParser, attrParser })
                .Write(", ").WriteContext().Write(")").EndStatement();
            // Case code goes inside an emitted null check, matching WriteTo, where a null selector
            // skips all cases.
            writer.WriteFormat("if ({0} != null) ", new string[] { valueVar }).Write("{").NewLine().Indent();
            ListCursor cursor = ((UntypedList)hostState.Reader.CollectNodes()).GetIterator();
            while (cursor.HasNext()) {
                XPathNode child = (XPathNode)cursor.Next();
                CaseStatement caseStatement = child.pendingValue as CaseStatement;
                if (caseStatement != null) {
                    caseStatement.EmitCase(writer, valueVar, matchedVar);
                }
            }
            writer.Outdent().Write("}").NewLine();
            if (defaultCase != null) {
                // The default block is guarded by the flag variable whose name each EmitCase call
                // received.
                writer.WriteFormat("if (!{0}) ", new string[] { matchedVar }).Write("{").NewLine().Indent();
                defaultCase.Compile(writer);
                writer.Outdent().Write("}").NewLine();
            }
        }
    }
}
