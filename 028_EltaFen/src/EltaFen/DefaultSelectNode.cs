/*
 * Represents a default branch that must sit directly under an rsb:select element. At run time it
 * updates the context and runs each child's executable tag in order. During code generation it
 * writes a marker comment and then emits each child the same way.
 */
using MelmeTro;

namespace EltaFen {
    /// <summary>
    /// Implements 'rsb:default', which may only appear inside 'rsb:select'
    /// </summary>
    internal sealed class DefaultSelectNode : ExecutableNode {
        private ValueStack.ContextHolder holder = new ValueStack.ContextHolder();

        public DefaultSelectNode(ConfigNode node)
        {
            this.holder.M = node;
            // The parent's local name is checked here, so construction throws LocatedRsbException
            // for any other parent.
            ProcessorFactory.CreateProcessor(this.holder.M.GetParent());

            if (!S3FileService.S3Location.StringEquals(this.holder.M.GetParent().GetLocalName(), "rsb:select", 670, 740)) {
                throw new LocatedRsbException("rsb:default", "rsb:default cannot be a child of " + this.holder.M.GetParent().GetLocalName() + ".", this.holder.M);
            }
        }
        public void ApplyToChildren(BusContext context)
        {
            // The listener is notified and the level set to this node's line number before any
            // child runs.
            context.NotifyListener();
            context.SetLevel(this.holder.M.lineNumber);
            object children = this.holder.M.ListChildren();
            object cursor = ((ObjectList) children).i();

            while (((ListCursor) cursor).HasNext()) {
                object child = (ConfigNode) ((ListCursor) cursor).Next();
                // The tag is cast directly, so a non-null tag that is not an ExecutableNode throws
                // InvalidCastException. Only null tags are skipped.
                object node = (ExecutableNode) ((ConfigNode) child).tag;

                if ((ExecutableNode) node != null) {
                    ((ExecutableNode) node).ApplyToChildren(context);
                }
            }
        }
        public void EmitChildren(CodeWriter writer)
        {
            writer.WriteComment("rsb:default").NewLine();
            object children = this.holder.M.ListChildren();
            object cursor = ((ObjectList) children).i();

            while (((ListCursor) cursor).HasNext()) {
                object child = (ConfigNode) ((ListCursor) cursor).Next();
                // The same direct cast happens here, so the "as" test below only filters out null
                // tags.
                object node = (ExecutableNode) ((ConfigNode) child).tag;

                if (node as ExecutableNode != null) {
                    (node as ExecutableNode).EmitChildren(writer);
                }
            }
        }
    }
}
