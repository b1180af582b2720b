/*
 * Implements an else branch, and its constructor accepts the node only under an if, match, call or
 * restrict parent that carries no attributes; otherwise it throws with the node's location. The
 * children are then run against a bus context or written out through a code writer, in list order.
 */
using MelmeTro;

namespace EltaFen
{
	internal sealed class ElseElement : ExecutableNode
	{
		private ConfigNode node;
		public ElseElement(ConfigNode uxIf) 
		{
			node = uxIf;
			ProcessorFactory.CreateProcessor(node.GetParent());

			bool b = node.GetParent().tag is IfKeyWord || 
				node.GetParent().tag is MatchElement ||
				node.GetParent().tag is CallKeyword ||
				node.GetParent().tag is RestrictBlock;
			if( ! b )
				throw new LocatedRsbException("rsb:else", "rsb:else can not be used here.", node);

			b = uxIf.bindings == null || uxIf.bindings.t() == 0;
			if( ! b )
				throw new LocatedRsbException("rsb:else", "rsb:else should not have any attributes.", node);
		}

		public void ExecuteChildren(BusContext c)
		{
			// The listener is notified and the level set to this node's line before any child
			// runs; children whose tag is not executable are skipped.
			c.NotifyListener();
			c.SetLevel(node.lineNumber);

			ObjectList collection = (ObjectList)node.ListChildren();
			ListCursor it = (ListCursor)collection.i();
			while( it.HasNext() )
			{
				ConfigNode element = it.Next() as ConfigNode;
				ExecutableNode exec = element.tag as ExecutableNode;
				if( exec != null )
					exec.qI(c);
			}
		}

		public void RenderChildren(CodeWriter cw)
		{
			cw.WriteComment("rsb:else").NewLine();

			ObjectList collection = (ObjectList)node.ListChildren();
			ListCursor it = (ListCursor)collection.i();
			while( it.HasNext() )
			{
				ConfigNode element = it.Next() as ConfigNode;
				ExecutableNode exec = element.tag as ExecutableNode;
				if( exec != null )
					exec.qh(cw);
			}
		}
	}
}
