using System;

namespace shared30l
{

    ////////////////////////////////////////////////////////////////////////////////
    //
    // Class : BreakSignal
    //
    // Exception thrown to leave the current iteration of a loop or call. 
    // 
    ////////////////////////////////////////////////////////////////////////////////


    internal sealed class BreakSignal : RssScriptException
    {

        /// <summary>
        /// Flow-control signal carrying the break node; when nothing catches it, the message set
        /// here is what gets reported.
        /// </summary>
        internal BreakSignal(XPathNode node) :
            base("rsb:break", "rsb:break can only be used within a loop or call.", node)
        {
        }
    }
}
