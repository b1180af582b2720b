/*
 * Runs the rsb:last keyword. The constructor rejects the node unless its parent's processor is a
 * CallKeyword or EnumKeyword and the node carries no attributes. ExecuteLast and EmitLast then
 * walk the node's children in order, calling qI or qh on each child whose tag is an
 * ExecutableNode.
 */
namespace EltaFen {
    using MelmeTro;
    internal sealed class LastProcessor : ExecutableNode {
        private ValueStack.ContextHolder holder = new ValueStack.ContextHolder();
        public LastProcessor(ConfigNode node) {
            this.holder.M = node;
            // The parent's processor is built first so its tag can be checked. CreateProcessor
            // returns null and changes nothing when the parent is already tagged.
            ProcessorFactory.CreateProcessor(this.holder.M.GetParent());
            bool valid = this.holder.M.GetParent().tag is CallKeyword || this.holder.M.GetParent().tag is EnumKeyword;
            if (valid == false) {
                throw new LocatedRsbException("rsb:last", "rsb:last can only be within rsb:call or rsb:enum.", this.holder.M);
            }
            // Null bindings count as having no attributes.
            valid = (null != node.bindings) && node.bindings.t() > 0;
            if (valid) {
                throw new LocatedRsbException("rsb:last", "rsb:last should not have any attributes.", this.holder.M);
            }
        }
        /// <summary>
        /// SetLevel receives this node's line number before any child runs. Children whose tag is
        /// not an ExecutableNode are skipped without error.
        /// </summary>
        public void ExecuteLast(BusContext context) {
            context.NotifyListener();
            context.SetLevel(this.holder.M.lineNumber);
            object children;
            children = this.holder.M.ListChildren();
            object cursor;
            cursor = ((ObjectList) children).i();
            while (((ListCursor) cursor).HasNext() == true) {
                object child;
                object processor;
                child = ((ConfigNode) ((ListCursor) cursor).Next());
                {
                    ConfigNode childNode = ((ConfigNode) child);
                    processor = childNode.tag;
                }
                bool found = processor as ExecutableNode != null;
                if (found == true) {
                    ((ExecutableNode) processor as ExecutableNode).qI(context);
                }
            }
        }
        public void EmitLast(CodeWriter writer) {
            writer.WriteComment("rsb:last").NewLine();
            object children;
            children = this.holder.M.ListChildren();
            object cursor;
            cursor = ((ObjectList) children).i();
            while (((ListCursor) cursor).HasNext() == true) {
                object child;
                child = ((ConfigNode) ((ListCursor) cursor).Next());
                {
                    ConfigNode childNode = ((ConfigNode) child);
                    object processor;
                    processor = childNode.tag;
                    bool found = processor as ExecutableNode != null;
                    if (found == true) {
                        ((ExecutableNode) processor as ExecutableNode).qh(writer);
                    }
                }
            }
        }
    }
}
