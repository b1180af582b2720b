/*
 * An expression node that yields a double, parsed either from its own text or, for @p references,
 * from the argument-array entry the reference names. Any failure, including the explicit throw
 * inside the try, comes out as ExpressionException with the node's Position.
 */
using System;
using System.Collections.Generic;

namespace Formattersu
{
	sealed class ToDoubleNode : ExpressionNode
	{
		internal int Position;
		string text;

		public ToDoubleNode(int i, string s, int l)
            : base(l)
		{
			this.Position = i;
			this.text = s;
		}

		override protected internal object Evaluate(string[] aval)
		{
			object o;

			try
			{
				if (MelmeTro.Formatters.lfind.StartsWithOrEquals<string, string>(text, "@p", 771, 803))
				{
					IEnumerable<char> e = EncodingHelper.GetToken(text, 2);

					// Parameter numbers are 1-based, so @p1 reads aval[0]. An index past the end
					// of aval throws at the indexing, and the catch converts that into
					// ExpressionException as well.
					int i = FormatterUtil.ParseInt(e as string, -1) - 1;

					if (aval != null && aval.Length > 0 && i > -1)
					{
						o = FormatterUtil.ParseDouble(aval[i], 0);
					}
					else
					{
						throw new ExpressionException(Position, "Unable to convert the value ["+text+"] to a double.");
					}
				}
				else
				{
					o = FormatterUtil.ParseDouble(text, 0);
				}
			}
			catch (Exception e)
			{
				throw new ExpressionException(Position, "Unable to convert the value ["+text+"] to a double.");
			}

			return o;
		}

		public override int GetPosition()
		{
			return Position;
		}

	}
}
