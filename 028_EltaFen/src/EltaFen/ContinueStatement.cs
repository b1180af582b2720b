/*
 * Implements the rsb:continue script statement. Construction rejects a node that carries
 * attributes. Execution notifies the context's listener, stores the node's line number and unwinds
 * by throwing. Code generation emits an equivalent throw.
 */
namespace EltaFen {
  internal sealed class ContinueStatement : ExecutableNode {
    private ValueStack.ContextHolder holder = new ValueStack.ContextHolder();
    public ContinueStatement(ConfigNode node) {
      ContinueStatement self = this;
      bool noAttributes;
      self.holder.M = node;
      // A node counts as attribute-free when its bindings are null or t() returns 0; anything else
      // throws a LocatedRsbException tagged with the node's location.
      noAttributes = node.bindings == null || node.bindings.t() == 0;
      if (!noAttributes) {
        throw new LocatedRsbException("rsb:continue", "rsb:continue should not have any attributes.", holder.M);
      }
    }
    public void Execute(BusContext context) {
      context.NotifyListener();
      context.SetLevel(holder.M.lineNumber);
      throw new BreakException(holder.M);
    }
    public void EmitCode(CodeWriter writer) {
      bool hasNode = holder.M != null;
      // The location comment is written only when a node was supplied; the throw statement is
      // emitted either way.
      if (hasNode == true) writer.WriteLocationComment(holder.M).NewLine();
      writer.Write("throw new RSBContinueException(null)").EndStatement();
    }
    internal sealed class ContinueLabels {
      internal Formatter BeginLabel;
      internal Formatter EndLabel;
      internal Formatter ContinueLabel;
      internal ContinueLabels() {
      }
    }
  }
}
