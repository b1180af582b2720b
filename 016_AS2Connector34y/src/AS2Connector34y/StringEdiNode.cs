/*
 * A text node of type 2. Its local name is read back from Buffer, which receives the constructor's
 * text, and its namespace is always empty. Its sequence is the segment of a parent
 * EdiElementNode2, and null under any other parent. A static helper forwards to
 * IPAddress.TryParse.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace AS2Connector34y
{
    internal sealed class StringEdiNode : ContainerNode
    {
        public HeaderEntry Buffer = new HeaderEntry();
        public StringEdiNode(string _LineText)
        {
            this.Buffer.L(_LineText);
        }
        public override string GetLocalName()
        {
            return ((this.Buffer.b()) as string);
        }
        public override string GetNamespace()
        {
            return ("").ToString();
        }
        public override int GetNodeType()
        {
            return 2;
        }
        public override EdiSegment GetSequence()
        {
            NodeBase parent = base.GetParent();
            // A missing parent also yields null, because the is test fails for null.
            return (parent is EdiElementNode2 ? (parent as EdiElementNode2).GetSequenceOwner() : null);
        }
        internal static bool TryParseAddress<V>(V address, ref IPAddress ipAddress, int seed1, int seed2)
            where V : class
        {
            return IPAddress.TryParse((string)(object)address, out ipAddress);
        }
    }
}
