/*
 * Handles an rsb:else element. The constructor rejects it unless its parent's handler is a
 * conditional, match rule, rsb call or restrict handler, and rejects any attributes. Process and
 * RenderText then hand the work to the handler stored in each child node's userData.
 */
namespace FormulaEngine {
    internal sealed class ElseElement : ElementHandlerBase {
        private XmlNode node;

        public ElseElement(XmlNode node) {
            this.node = node;

            // Runs on the parent before its userData is inspected, so the parent's handler is
            // created before the type test below.
            KeywordFactory.CreateHandler(this.node.GetParent());

            if (!(this.node.GetParent().userData is ConditionalElement)
                && !(this.node.GetParent().userData is MatchRule)
                && !(this.node.GetParent().userData is RsbCallElement)
                && !(this.node.GetParent().userData is RestrictHandler)
                ) {
                throw new LocatedScriptException("rsb:else", "rsb:else can not be used here.", this.node);
            }

            if (node.attributes != null && node.attributes.CountItems() != 0) {
                throw new LocatedScriptException("rsb:else", "rsb:else should not have any attributes.", this.node);
            }
        }
        public void Process(FeedContext context) {
            // The context's deferred work runs before the position is set to this node's ordinal.
            context.ExecuteDeferred();

            context.SetPosition(this.node.ordinal);

            ObjectList3 sList = this.node.GetChildren();
            ArrayListCursor li = sList.CreateCursor();
            while (li.IsAtEnd()) {
                XmlNode child = (XmlNode)li.NextItem();
                ElementHandlerBase parser = (ElementHandlerBase)child.userData;
                // Children whose userData holds no handler are skipped; the rest are processed
                // through L in the order the cursor gives them.
                if (parser != null) {
                    parser.L(context);
                }
            }
        }
        public string RenderText() {
            string result = "";
            ObjectList3 sList = this.node.GetChildren();
            ArrayListCursor li = sList.CreateCursor();
            while (li.IsAtEnd()) {
                XmlNode child = (XmlNode)li.NextItem();
                ElementHandlerBase parser = (ElementHandlerBase)child.userData;
                if (parser != null) {
                    // Each handled child's MD text is appended in cursor order; with no handled
                    // children the result is the empty string.
                    result += parser.MD();
                }
            }
            return result;
        }
    }
}
