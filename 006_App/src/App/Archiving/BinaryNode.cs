/*
 * Evaluates one binary operator node of the parsed tree. It evaluates both child nodes, converts
 * their numeric results to double and applies the operator chosen by its code. Comparisons and
 * logical operators yield int 1 or 0, and arithmetic yields double. A non-numeric child result,
 * such as the shared error marker, or an unknown code yields the error marker.
 */
using System;
namespace App.Archiving {
	/// <summary>
	/// This class implements binary operators,
	/// ie. **, *, /, %, +, -, &lt;, &lt;=, &gt;=, &gt;, ==, !=, &amp;, ^, |, &amp;&amp;, ||.
	/// </summary>
	internal sealed class BinaryNode : ExpressionNode {
		private int op;

		private ExpressionNode right;

		private ExpressionNode left;

		/// <summary>
		/// Reduce passes the node it popped first, the right-hand operand, as right, so for "7-2"
		/// right is 2 and left is 7.
		/// </summary>
		public BinaryNode(int op, ExpressionNode right, ExpressionNode left) {
			this.right = right;
			this.left = left;
			this.op = op;
		}

		protected internal override object Evaluate(string[] parameters) {
			object v1 = right.Evaluate(parameters);
			object v2 = this.left.Evaluate(parameters);
			if (!ExpressionNode.IsNumeric(v1) || !ExpressionNode.IsNumeric(v2)) {
				return ExpressionNode.ErrorValue;
			}

			// y is the left operand and x the right, so each case computes left op right; for
			// example 7-2 gives y-x = 5.
			double x = ExpressionNode.ToDouble(v1);
			double y = ExpressionNode.ToDouble(v2);
			switch (this.op) {
				case 21:
				return Math.Pow(y, x);

				case 31:
				return y*x;

				case 32:
				return y/x;

				case 33:
				return y%x;

				case 41:
				return y+x;

				case 42:
				return y-x;

				case 51:
				return y < x ? 1 : 0;

				case 52:
				return y <= x ? 1 : 0;

				case 53:
				return y >= x ? 1 : 0;

				case 54:
				return y > x ? 1 : 0;

				case 61:
				return y==x ? 1 : 0;

				case 62:
				return y!=x ? 1 : 0;
				
				case 71:
				// Bitwise operators first truncate both sides toward zero to int, so 2.9 & 3
				// becomes 2 & 3 = 2.
				int vv1 = (int)x;
				int vv2 = (int)y;
				return vv2 & vv1;
				
				case 81:
				vv1 = (int)x;
				vv2 = (int)y;
				return vv2 ^ vv1;
				
				case 91:
				vv1 = (int)x;
				vv2 = (int)y;
				return vv2 | vv1;
				
				case 101:
				// Only values above zero count as true, so a negative operand is false here.
				return (y>0 && x>0) ? 1 : 0;

				case 111:
				return (y>0 || x>0) ? 1 : 0;
				
			}
			return ExpressionNode.ErrorValue;
		}

		public override int GetIndex() {
			return this.left.GetIndex();
		}
	}
}
