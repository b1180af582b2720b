/*
 * A one-operand expression node: the child is evaluated and, if IsNumber accepts the value, rank
 * selects negation (11), logical not (12) or bitwise complement (13). Anything else gives
 * "#Error!".
 */
using System.Collections;

namespace Formattersu
{
	sealed class UnaryNode : ExpressionNode
	{
		public UnaryNode(int i, ExpressionNode x, int l) : base(l)
		{
			this.rank = i;
			this.left = x;
		}

		override protected internal object Evaluate(string[] aval)
		{
			object value = left.Evaluate(aval);

			if (IsNumber(value))
			{
				double d = ToDouble(value);

				switch (rank)
				{
					case 11:
						return 0 - d;
					case 12:
						// Only values above zero count as true, so 0 and -3 both give 1.
						return d > 0 ? 0 : 1;
					case 13:
						// Truncates before complementing, so 5.7 becomes 5 and ~5 is -6.
						int i = (int)d;
						return ~i;
				}
			}

			return "#Error!";
		}

		public override int GetPosition()
		{
			return left.GetPosition();
		}

		internal static bool TableContainsValue<T0, T1>(T1 table, T0 value, int key, char check) where T1 : Hashtable
		{
			return table.ContainsValue(value);
		}
	}
}
