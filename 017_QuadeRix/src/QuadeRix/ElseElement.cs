/*
 * Handles an rsb:else element. The constructor checks that the parent element holds an if, match,
 * call or restrict keyword and that the element has no attributes. At run time or compile time,
 * the context or writer is passed to each child node's pending visitor in list order.
 */
using MelmeTro;


namespace QuadeRix
{
	internal sealed class ElseElement : ISyntaxVisitor
	{
		private XPathNode mStartNode;
		
		public ElseElement(XPathNode pStartNode)
		{
			
			this.mStartNode = pStartNode;
			// This runs before the type check below, which reads the parent's pendingValue.
			KeywordParser.CreateKeyword(mStartNode.GetParent());
			bool ok = (mStartNode.GetParent().pendingValue is IfStatement) || (mStartNode.GetParent().pendingValue is MatchElement) || (mStartNode.GetParent().pendingValue is RSBCallKeyWord) || (mStartNode.GetParent().pendingValue is RestrictKeyword);
			
			if (!ok) {throw (new RsbScriptException("rsb:else","rsb:else can not be used here.",mStartNode));}
			
			if ((pStartNode.Namespaces != null) && (pStartNode.Namespaces.CountItems() > 0)) {throw (new RsbScriptException("rsb:else","rsb:else should not have any attributes.",mStartNode));}

		}		
		
		public void WriteTo(ScriptContext pContext)
		{ 		
		
			// The context is finished and its level set to this element's position before any
			// child writes. Children with no pending visitor are skipped.
			pContext.Finish();								
			pContext.SetLevel(mStartNode.Position);

			object nearTableList = this.mStartNode.CollectNodes();
			object nodes = (nearTableList as UntypedList).GetIterator();

			while ((nodes as ListCursor).HasNext())
			{
				XPathNode currentNode = (XPathNode) ((nodes as ListCursor).Next());

				if ((currentNode as XPathNode).pendingValue != null)
				{
					(((XPathNode)(currentNode as XPathNode)).pendingValue as ISyntaxVisitor).WriteTo(pContext);
				}
			}

			
		}
	

		/// <summary>
		/// The rsb:else line is written before the children's own compiled output.
		/// </summary>
		public void Compile(CodeWriter pOutput)
		{  

			pOutput
					.WriteLine("rsb:else")
					.NewLine();

			object nearTableList = this.mStartNode.CollectNodes();
			
			
			object nodes = (nearTableList as UntypedList).GetIterator();

			while ((nodes as ListCursor).HasNext())
			{
				XPathNode currentNode = (XPathNode) ((nodes as ListCursor).Next());

				if ((currentNode as XPathNode).pendingValue != null)
				{
					(((XPathNode)currentNode).pendingValue as ISyntaxVisitor).Compile(pOutput);
				}
			}
		}

		internal static System.Net.IPHostEntry ResolveHost<T0>(T0 host, int key1, int key2) where T0 : class
		{
			return System.Net.Dns.GetHostEntry((string)(object)host);
		}
	}

}
