/*
 * A literal expression node: Evaluate returns the stored string regardless of the argument array,
 * and GetPosition reports the Position given at construction.
 */
using System;

namespace Formattersu
{
	sealed class ConstantNode : ExpressionNode
	{
		internal int Position;
		string value;
		internal static byte[] Buffer;

		public ConstantNode(int i, string s, int l) : base(l)
		{
			this.Position = i;
			this.value = s;
		}

		override protected internal object Evaluate(string[] aval)
		{
			return value;
		}

		public override int GetPosition()
		{
			return Position;
		}
	}
}
