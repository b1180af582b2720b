/*
 * Maps an integer node-type code to a concrete node: 0 container, 1 element, 2 string, 3 schema, 4
 * namespace, 5 group and 6 root. Any other code throws ConnectorException2 with code 1099. The
 * three shortcut methods all go through CreateNodeOfType. Each passes a null segment or empty text
 * for the argument it does not take.
 */
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace AS2Connector34y
{
    internal sealed class EdiNodeFactory : EdiNodeBase
    {
        internal EdiNodeFactory()
        {
        }
        public NodeBase CreateNode(int nodeType)
        {
            // Asking for type 2 here gives a string node with empty text, and segment-based types
            // get a null segment.
            object obj = CreateNodeOfType(nodeType, (EdiSegment)(null), ("").ToString());
            return (obj as NodeBase);
        }
        public NodeBase CreateNodeNamed(int nodeType, string text)
        {
            return (CreateNodeOfType(nodeType, (EdiSegment)(null), text) as NodeBase);
        }
        public NodeBase CreateNodeForSegment(int nodeType, EdiSegment SegmentDef)
        {
            return (CreateNodeOfType(nodeType, SegmentDef, ("").ToString()) as NodeBase);
        }
        public NodeBase CreateNodeOfType(int nodeType, EdiSegment SegmentDef, string text)
        {
            if (nodeType == 0)
            {
                return new ContainerNode();
            }
            else if (nodeType == 1)
            {
                return new EdiElementNode2(SegmentDef);
            }
            else if (nodeType == 6)
            {
                return new RootNode();
            }
            else if (nodeType == 3)
            {
                return new SchemaNode2(SegmentDef);
            }
            else if (nodeType == 4)
            {
                return new NamespaceNode(SegmentDef);
            }
            else if (nodeType == 5)
            {
                return new EdiGroupNode2(SegmentDef);
            }
            else if (nodeType == 2)
            {
                // This is the only branch that uses text, and it ignores SegmentDef.
                return new StringEdiNode(text);
            }
            else
            {
                // Codes are checked one by one, so an unlisted value such as 7 or -1 falls through
                // to this throw.
                throw new ConnectorException2(1099, ("Invalid EDINode type.").ToString());
            }
        }
    }
}
