/*
 * Implements a break directive: the constructor rejects any attributes, and Execute makes two
 * calls on the context and then always throws BreakException, which unwinds out of the evaluation
 * that called it.
 */
namespace App.Operations {
    ////////////////////////////////////////////////////////////////////////////
    ///
    /// \brief Operation tag processor which halts script evaluation.
    /// @description 
    /// This handles the rsb:break op tag.
    ///
    ////////////////////////////////////////////////////////////////////////////
    internal sealed class BreakDirective : IDirective {
        // Internal Data Members.
        private Element element;
	
        // Constructor.
        public BreakDirective(Element element) {
            this.element = element;
            // clt holds the attributes; a count above zero means at least one attribute was given.
            if (element.clt != null && element.clt.sP() > 0) {
                throw new ScriptException("rsb:break", "rsb:break should not have any attributes.", this.element);
            }
        }


        public void Execute(RequestContext context) {
            context.sD();
            context.ng(this.element.cma);
            // Thrown in every case, so Execute never returns normally.
            throw new BreakException(this.element);
        }

        public string GetSummary() {
            string summary = "";
            return summary;
        }
    }
}
