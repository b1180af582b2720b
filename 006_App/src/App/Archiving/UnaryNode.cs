/*
 * Evaluates a prefix operator over one child node. Code 11 negates, and code 12 gives 1 for a zero
 * or negative value and 0 otherwise. Code 13 complements the value truncated to int, so ~2 is -3.
 * A non-numeric child or any other code yields the error marker.
 */
namespace App.Archiving {
	
	/// <summary>
	/// This class implements unary operators,
	/// ie. !, ~, -(negative).
	/// </summary>
	internal sealed class UnaryNode : ExpressionNode {
		private int op;

		private ExpressionNode operand;

		public UnaryNode(int op, ExpressionNode operand) {
			this.op = op;
			this.operand = operand;
		}

		protected internal override object Evaluate(string[] parameters) {
			object value = operand.Evaluate(parameters);
			if (ExpressionNode.IsNumeric(value)) {
				double v = ExpressionNode.ToDouble(value);
			switch (this.op) {
				case 11:
				return 0-v;
				
				case 12:
				return v > 0 ? 0 : 1;
				
				case 13:
				int iv = (int)v;
				return ~iv;
			}
			}
			return ExpressionNode.ErrorValue;
		}

		public override int GetIndex() {
			return operand.GetIndex();
		}
	}
}
