using MelmeTro;
namespace FormulaEngine
{
    /// <summary>
    /// Handler for rsb:continue. The directive takes no attributes.
    /// </summary>
    internal sealed class ContinueStatement : ElementHandlerBase
    {
        public ContinueStatement(XmlNode node)
        {
            this.node = node;
            bool valid = node.attributes == null || node.attributes.Mc () == 0;
            if (!valid) {
                throw new LocatedScriptException ("rsb:continue", "rsb:continue should not have any attributes.", this.node);
            }
        }
        /// <summary>
        /// Executes the <c>rsb:continue</c> directive and causes the script engine unwind 
        /// until the closest loop is reached to process another iteration.
        /// </summary>
        /// <param name="context">
        /// The OTK context
        /// </param>
        /// <returns>void</returns>
        public void Execute (FeedContext context)
        {
			// Deferred work is run and the position recorded before throwing, so the enclosing
			// loop resumes from this node with nothing pending.
			context.ExecuteDeferred ();
			context.SetPosition (this.node.ordinal);
            // Control leaves through this exception, never through a normal return, so the code
            // that catches it is what decides where execution goes next.
            throw new BreakSignal(this.node);
        }
        /// <summary>
        /// This operation has no additional data.
        /// </summary>
        /// <returns>string</returns>
        public string GetName ()
        {
            string result = "";
            return result;
        }
        private XmlNode node = null;
    }
}
