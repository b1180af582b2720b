/*
 * Declares a plain holder of feed-level text fields, all starting empty, plus an attribute map,
 * together with RssScriptException, the base for script errors. That exception turns the XPathNode
 * where an error arose into a file-and-line suffix for the base message and keeps the same
 * location in its own fields. AccessDeniedException passes no node, so it carries no location.
 */
namespace shared30l
{
    ////////////////////////////////////////////////////////////////////////////////
    //
    // Class : FeedOptions
    //
    // Sugar Class for Item Objects
    //
    ////////////////////////////////////////////////////////////////////////////////
    
    
    internal sealed class FeedOptions 
    {
        public string Title = "";
        public string Description = "";
        public string Link = "";
        public string Author = "";
        public string Category = "";
        public string Language = "";
        public string Copyright = "";
        public string Generator = "";
        public string Summary = "";
        public string Footer = "";
        public string Header = "";
        public string Identifier = "";
        public AttributeMap Entries = new AttributeMap();
    }
    ////////////////////////////////////////////////////////////////////////////////
    //
    // Class : RssScriptException
    //
    // The RssScriptException class is the base class for script exceptions.
    //
    ////////////////////////////////////////////////////////////////////////////////

    
    internal class RssScriptException: MelmeTro.RSBException 
    {
        /// <summary>
        /// The node the error was raised for; it may be null, as AccessDeniedException shows.
        /// </summary>
        internal XPathNode scriptNode;
        
        /// <summary>
        /// filePath stays empty and lineNumber stays zero unless the node and its context are
        /// present.
        /// </summary>
        internal string filePath = "";
        internal int lineNumber = 0;

        private static string DescribeLocation(XPathNode node)
        {
            string details = "";
            // Returns an empty suffix unless the node, its context and the context's file path are
            // all set.
            if (((node != null) 
                        && (node.Context != null) 
                        && (node.Context.FilePath != null)))
            {
                // The line is Depth minus the context's LineOffset, so for Depth 42 and offset 30
                // the text ends with "Line: 12".
                details = (((("\n File: " 
                            + WebUtils.ResolveItemName(node.Context.FilePath)) + "\n Line: ") 
                            + (node.Depth - node.Context.LineOffset)));
            }
    
            return details;
        }
    
        internal RssScriptException(string code, string message, XPathNode node) : 
                base(code, message, DescribeLocation(node))
        {
            // Uses the same Depth-minus-LineOffset rule as the message suffix, so both report the
            // same line.
            if (((node != null) 
                        && (node.Context != null)))
            {
                this.filePath = WebUtils.ResolveItemName(node.Context.FilePath);
                lineNumber = (node.Depth - node.Context.LineOffset);
            }
    
            this.scriptNode = node;
        }
        
        private string FormatHtml(string code, string message, XPathNode node)
        {
            string html = "";
            // Builds an HTML fragment that puts code, file, line and message each on its own line
            // ending in <br>.
            html = MelmeTro.FileOps.Read.ConcatStrings(html, "\n<br><b>Code:</b>", code, "<br>", 743, 738);
            html = MelmeTro.FileOps.Read.ConcatStrings(html, "\n<br><b>File: </b>", this.filePath, "<br>", 433, 436);
            html = (html + ("\n<br><b>Line: </b>" 
                        + (lineNumber + "<br>")));
            html = (html + ("\n<br><b>Message: </b>" + (message + "<br>")));
            return html;
        }
    }
    ////////////////////////////////////////////////////////////////////////////////
    //
    // Class : AccessDeniedException
    //
    ////////////////////////////////////////////////////////////////////////////////    
    
    
    internal sealed class AccessDeniedException : RssScriptException
    {
        public AccessDeniedException() : 
                base("rsb:auth", ("Access denied." + ""), null)
        {
        }
    }
}
