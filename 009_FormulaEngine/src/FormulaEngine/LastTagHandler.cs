/*
 * Handles an "rsb:last" element. At parse time it makes sure the parent element's handler exists
 * and is a call or enum handler, and that the element has no attributes; otherwise it throws an
 * rsb:last error. At run time it runs the context's deferred work, moves the context to its own
 * position and runs its children's handlers.
 */
namespace FormulaEngine {
    internal sealed class LastTagHandler : ElementHandlerBase {
        private XmlNode node;

        public LastTagHandler(XmlNode node) {
            this.node = node;
            // Builds the parent's handler first so the type check below has something to read; if
            // the parent already has one, this call returns null and changes nothing.
            KeywordFactory.CreateHandler(this.node.GetParent());
            bool valid = this.node.GetParent().userData is RsbCallElement || this.node.GetParent().userData is Enumeration;
            if (!valid) {
                throw new LocatedScriptException("rsb:last", "rsb:last can only be within rsb:call or rsb:enum.", this.node);
            }

            valid = node.attributes == null || node.attributes.CountItems() == 0;
            if (!valid) {
                throw new LocatedScriptException("rsb:last", "rsb:last should not have any attributes.", this.node);
            }
        }

        public void Execute(FeedContext context) {
            context.ExecuteDeferred();
            context.SetPosition(this.node.ordinal);
            ObjectList3 children = this.node.GetChildren();
            ArrayListCursor cursor = children.CreateCursor();
            while (cursor.IsAtEnd()) {
                XmlNode child = (XmlNode) cursor.NextItem();
                // Children without a handler are skipped.
                ElementHandlerBase handler = (ElementHandlerBase) child.userData;
                if (handler != null) {
                    handler.Execute(context);
                }
            }
        }

        public string GetContent() {
            string content = "";
            ObjectList3 children = this.node.GetChildren();
            ArrayListCursor cursor = children.CreateCursor();
            while (cursor.IsAtEnd()) {
                XmlNode child = (XmlNode) cursor.NextItem();
                // Child handlers' content is appended in order; children without a handler add
                // nothing.
                ElementHandlerBase handler = (ElementHandlerBase) child.userData;
                if (handler != null) {
                    content += handler.GetContent();
                }
            }

            return content;
        }
    }
}
