/*
 * Wraps an EdiSegment as a node of type 5 with the fixed local name "TX". The segment is kept in
 * an EdiState field and is used as the namespace source, the sequence owner and the sequence. A
 * static helper resolves a type name through Type.GetType.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.CodeDom.Compiler;

namespace AS2Connector34y
{
    internal sealed class EdiGroupNode2 : ContainerNode
    {
        private DataEncoderBase.EdiState state = new DataEncoderBase.EdiState();
        public EdiGroupNode2(EdiSegment SegmentDef)
        {
            // The field is untyped, so every getter below casts it back with as EdiSegment.
            this.state.u = SegmentDef;
        }
        public override string GetLocalName()
        {
            return ("TX").ToString();
        }
        public override string GetNamespace()
        {
            return (this.state.u as EdiSegment).GetContent();
        }
        public override int GetNodeType()
        {
            return 5;
        }
        public override EdiSegment GetSequenceOwner()
        {
            return this.state.u as EdiSegment;
        }
        public override EdiSegment GetSequence()
        {
            return this.state.u as EdiSegment;
        }
        internal static Type ResolveType<T>(T Value, int seed1, int seed2)
            where T : class
        {
            // Type.GetType returns null when the name cannot be resolved.
            return Type.GetType((string)(object)Value);
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct LayoutBuffer
        {
            internal long[] values;
        }
    }
}
