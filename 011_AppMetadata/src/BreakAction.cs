/*
 * Implements rsb:break, which takes no attributes. Execute flushes pending output, resets the
 * depth to the node's offset and always throws BreakOutsideLoopException, so it never returns
 * normally.
 */
namespace App.Metadata {
    internal sealed class BreakAction: IRsbElement {
        public BreakAction(XmlNode node) {
            this.node = node;
            bool noAttributes = node.Attributes == null || node.Attributes.GetCount () == 0;
            if (!noAttributes) {
                throw new ScriptException ("rsb:break", "rsb:break should not have any attributes.", this.node);
            }
        }

        public void Execute(RequestContext context) {
            context.FlushPending ();
            context.SetDepth (this.node.Offset);
            throw new BreakOutsideLoopException (this.node);
        }

        public string GetDescription() {
            string description = "";
            return description;
        }

        private XmlNode node;
    }
}
