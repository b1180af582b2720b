/*
 * Container node of type 4 and local name "FG" that wraps the EdiSegment given to its constructor.
 * The segment is kept in state and returned by GetSequence and GetSequenceOwner, and its content
 * is the namespace that MatchesName falls back to.
 */
using System;
namespace AS2Connector34y
{
	internal sealed class NamespaceNode : ContainerNode
	{
		private AsnBase.EdiState state = new AsnBase.EdiState();

		public NamespaceNode(EdiSegment segment)
			: base()
		{
			state.u = segment;
		}

		public override string GetLocalName()
		{
			IConvertible name = "FG";
			return (string)name;
		}

		public override string GetNamespace()
		{
			IConvertible name = state.u.GetContent();
			return (string)name;
		}

		public override int GetNodeType()
		{
			return 4;
		}

		public override EdiSegment GetSequenceOwner()
		{
			object segment = state.u;
			return (EdiSegment)segment;
		}

		public override EdiSegment GetSequence()
		{
			return state.u as EdiSegment;
		}
	}
}
