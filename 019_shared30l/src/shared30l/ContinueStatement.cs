/*
 * Implements the rsb:continue instruction: construction rejects any attribute on the node, and
 * Process calls the session's error handler, records the node's depth on the session, then unwinds
 * by throwing BreakSignal.
 */
using System;

namespace shared30l
{
    ////////////////////////////////////////////////////////////////////////////////
    //
    // Class : ContinueStatement
    //
    // Instruction for a rsb:continue 
    // 
    // Remarks: 
    // <rsb:continue /> - Signals to an iteration instruction to proceed with the next 
    //                    iteration of the loop 
    //
    ////////////////////////////////////////////////////////////////////////////////
    

    
    internal sealed class ContinueStatement : IProcessor
    {
        private XPathNode node;
        
        public ContinueStatement(XPathNode node)
        {
            this.node = node;
            
            // A null or empty attribute collection passes, and any attribute fails at construction
            // time.
            if (((node.Attributes != null) 
                        && (node.Attributes.Count() != 0)))
            {
                throw new RssScriptException("rsb:continue", "rsb:continue should not have any attributes.", this.node);
            }
        }
        
        public void Process(QuerySession session)
        {
            
            session.InvokeErrorHandler();
            session.SetDepth(this.node.Depth);
            // Process never returns normally; every call ends in this throw.
            throw new BreakSignal(this.node);
        }
        
        public string GetProcessName()
        {
            return "";
        }
    }
}
