/*
 * Turns a script element into its processor object. CreateTag checks the element's local name with
 * HmacHelper.StartsWithPrefix against "rsb:", picks a processor class by the keyword from
 * GetBaseUri, stores it in the element's Tag, and tells a dispatching parent about the new child.
 * Processors such as LastTag call back into CreateTag for their parent, so parents get built on
 * demand, and the Tag check at the top keeps an element from being built twice.
 */
using MelmeTro;





namespace shared30l
{
    internal sealed class TagParserFactory
    {

        /// <summary>
        /// Returns null, not the existing processor, when the element already has a Tag, and in
        /// that case neither rebuilds nor redispatches it.
        /// </summary>
        public static IProcessor CreateTag(XPathNode pw)
        {
            IProcessor ret = null;
            // The keyword comes from GetBaseUri, not from the local name; the local name is used
            // only for the prefix check and for the last error message.
            string value_ = pw.GetBaseUri();
            if (!(pw.Tag == null))
            {
                ret = null;
            }
            else if (HmacHelper.StartsWithPrefix(pw.GetLocalName(), "rsb:", 302,291))
            {
                // Branches are tested top to bottom and the first StringSlicer.rr match wins.
                // Several keywords share one class: select and switch, equal and equals, the three
                // exist forms, the three notexist forms, and notequal and notequals.
                if (StringSlicer.rr(value_, "info"))
                {
                    ret = new InfoSectionSource(pw);
                }
                else if (StringSlicer.rr(value_, "set"))
                {
                    ret = new SetDirective(pw);
                }
                else if (StringSlicer.rr(value_, "call"))
                {
                    ret = new RsbCallHandler(pw);
                }
                else if (StringSlicer.rr(value_, "check"))
                {
                    ret = new CheckElement(pw);
                }
                else if (StringSlicer.rr(value_, "enum"))
                {
                    ret = new ItemEnumerator(pw);
                }
                else if (StringSlicer.rr(value_, "first"))
                {
                    ret = new FirstNode(pw);
                }
                else if (StringSlicer.rr(value_, "last"))
                {
                    ret = new LastTag(pw);
                }
                else if (StringSlicer.rr(value_, "unset"))
                {
                    ret = new ItemElement(pw);
                }
                else if (StringSlicer.rr(value_, "restrict"))
                {
                    ret = new RestrictDirective(pw);
                }
                else if (StringSlicer.rr(value_, "include"))
                {
                    ret = new IncludeNode(pw);
                }
                else if (StringSlicer.rr(value_, "map"))
                {
                    ret = new MapTag(pw);
                }
                else if (StringSlicer.rr(value_, "cache"))
                {
                    ret = new CacheDirective(pw);
                }
                else if (StringSlicer.rr(value_, "select") || StringSlicer.rr(value_, "switch"))
                {
                    ret = new SelectDirective(pw);
                }
                else if (StringSlicer.rr(value_, "case"))
                {
                    ret = new CaseDirective(pw);
                }
                else if (StringSlicer.rr(value_, "render"))
                {
                    ret = new RenderElement(pw);
                }
                else if (StringSlicer.rr(value_, "else"))
                {
                    ret = new ElseStatement(pw);
                }
                else if (StringSlicer.rr(value_, "equal") || StringSlicer.rr(value_, "equals"))
                {
                    ret = new EqualsElement(pw);
                }
                else if (StringSlicer.rr(value_, "exist") || StringSlicer.rr(value_, "exists") || StringSlicer.rr(value_, "notnull"))
                {
                    ret = new NotNullElement(pw);
                }
                else if (StringSlicer.rr(value_, "notexist") || StringSlicer.rr(value_, "notexists") || StringSlicer.rr(value_, "null"))
                {
                    ret = new NullElement(pw);
                }
                else if (StringSlicer.rr(value_, "notequal") || StringSlicer.rr(value_, "notequals"))
                {
                    ret = new NotEqualsElement(pw);
                }
                else if (StringSlicer.rr(value_, "throw"))
                {
                    ret = new ThrowElement(pw);
                }
                else if (StringSlicer.rr(value_, "finally"))
                {
                    ret = new FinallyNode(pw);
                }
                else if (StringSlicer.rr(value_, "pipe"))
                {
                    ret = new PipeTag(pw);
                }
                else if (StringSlicer.rr(value_, "try"))
                {
                    ret = new TryElement(pw);
                }
                else if (StringSlicer.rr(value_, "print"))
                {
                    ret = new PrintTemplate(pw);
                }
                else if (StringSlicer.rr(value_, "catch"))
                {
                    ret = new RsbCatchHandler(pw);
                }
                else if (StringSlicer.rr(value_, "break"))
                {
                    ret = new BreakDirective(pw);
                }
                else if (StringSlicer.rr(value_, "push"))
                {
                    ret = new RssItemTemplate(pw);
                }
                else if (StringSlicer.rr(value_, "match"))
                {
                    ret = new MatchTag(pw);
                }
                else if (StringSlicer.rr(value_, "continue"))
                {
                    ret = new ContinueStatement(pw);
                }
                else if (StringSlicer.rr(value_, "default"))
                {
                    ret = new DefaultDirective(pw);
                }
                else if (StringSlicer.rr(value_, "script"))
                {
                    ret = new ScriptBlock(pw);
                }
                else if (StringSlicer.rr(value_, "sign"))
                {
                    ret = new TypedValueNode(pw);
                }
                else if (StringSlicer.rr(value_, "connector"))
                {
                    ret = new ConnectorBlock(pw);
                }
                else if (StringSlicer.rr(value_, "import"))
                {
                    ret = new ImportElement(pw);
                }
                else{
                    // A prefixed name whose keyword matches no branch ends here, so supporting a
                    // new keyword needs a new branch above.
                    throw new RssScriptException("rsb:parse", "Could not recognize the keyword '" + value_ + "'. Please verify the keyword name.", pw);
                }
                
                // Tag is set only after the constructor returns. A constructor that throws
                // therefore leaves the element untagged, so a later CreateTag call tries again,
                // and inside the constructor the element's own Tag is still null.
                pw.Tag = ret;
                // Only a parent whose processor is an IDispatcher is told about the child, and
                // only after Tag is set, so the dispatcher sees the finished processor.
                if (!(pw.GetParent() == null) && pw.GetParent().Tag is IDispatcher)
                {
                    (( IDispatcher)pw.GetParent().Tag).Dispatch(pw);
                }
            }
            else
            {
                // Names failing the prefix check get the same rsb:parse code as unknown keywords,
                // but the message quotes the local name.
                throw new RssScriptException("rsb:parse", "Could not recognize the keyword '" + pw.GetLocalName() + "'. Please verify the keyword name.", pw);
            }
            IProcessor dc = ret;
            return dc;
        }

    }
}
