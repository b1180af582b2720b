/*
 * Handles a break statement as an executable node. The constructor rejects any attributes.
 * Execution passes the statement's line number to context.SetLevel and throws BreakException2, so
 * control leaves through the exception and no value is returned. Code generation writes a location
 * comment and then a throw of RSBBreakException.
 */
using EltaFen;

namespace EltaFen
{
	internal sealed class BreakStatement : ExecutableNode
	{
		public BreakStatement(ConfigNode node)
		{
			this.nodeHolder.M = node;
			// A null bindings list and an empty one both count as having no attributes.
			bool flag = node.bindings != null && node.bindings.t() != 0;
			if (flag)
			{
				throw new LocatedRsbException("rsb:break", "rsb:break should not have any attributes.", this.nodeHolder.M);
			}
		}

		public void Execute(BusContext context)
		{
			context.NotifyListener();
			context.SetLevel(this.nodeHolder.M.lineNumber);
			throw new BreakException2(this.nodeHolder.M);
		}

		public void EmitCode(CodeWriter writer)
		{
			bool flag = this.nodeHolder.M != null;
			if (flag)
			{
				writer.WriteLocationComment(this.nodeHolder.M).NewLine();
			}
			writer.Write("throw new RSBBreakException(null)").EndStatement();
		}

		private ValueStack.ContextHolder nodeHolder = new ValueStack.ContextHolder();
	}
}
