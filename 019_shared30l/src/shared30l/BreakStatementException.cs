using System;

namespace shared30l
{
    ////////////////////////////////////////////////////////////////////////////////
    //
    // Class : BreakStatementException
    //
    // Exception thrown when rsb:break is used outside of a loop or call. 
    // 
    ////////////////////////////////////////////////////////////////////////////////
    
    
    internal sealed class BreakStatementException : RssScriptException
    {
        /// <summary>
        /// Raised when rsb:break appears where no loop or call catches it.
        /// </summary>
        public BreakStatementException(XPathNode node) : 
                base("rsb:break", ("rsb:break can only be used within a loop or call." + ""), node)
        {
        }
    }
}
