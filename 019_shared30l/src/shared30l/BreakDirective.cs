/*
 * Handles an rsb:break element, which may carry no attributes. Process runs the session's error
 * handler, records the element's depth and then throws BreakStatementException with the node, so
 * Process can only end by that exception.
 */
using MelmeTro;

namespace shared30l
{
    internal sealed class BreakDirective : IProcessor
    {
        private XPathNode node;
        public BreakDirective(XPathNode node)
        {
            this.node = node;
            // A null attribute collection and an empty one are both accepted.
            bool a = node.Attributes == null || node.Attributes.nU() == 0;
            if (!a)
            {
                throw new RssScriptException("rsb:break", "rsb:break should not have any attributes.", this.node);
            }
        }
        public void Process(QuerySession session)
        {
            session.InvokeErrorHandler();
            session.SetDepth(this.node.Depth);
            throw new BreakStatementException(this.node);
        }
        public string GetProcessName()
        {
            string a = "";
            return a;
        }
    }
}
