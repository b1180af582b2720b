/*
 * Handles the rsb:break keyword, which takes no attributes. Executing it runs deferred work,
 * records the node's position and throws BreakOutsideLoopException for an enclosing handler to
 * catch.
 */
namespace FormulaEngine
{
	internal sealed class BreakElement : ElementHandlerBase
	{

		private XmlNode node;

		public BreakElement(XmlNode node)
		{
			this.node = node;
			if (node.attributes != null && node.attributes.CountItems() != 0)
			{
				throw new LocatedScriptException("rsb:break", "rsb:break should not have any attributes.", this.node);
			}
		}

		public void Execute(FeedContext context)
		{
			context.ExecuteDeferred();
			context.SetPosition(this.node.ordinal);
			throw new BreakOutsideLoopException(this.node);
		}

		public string Text()
		{
			string result = "";
			return result;
		}
	}
}
