/*
 * An exception that carries a position in the expression text along with its message;
 * SetErrorPosition can replace that position later.
 */
using System;

namespace Formattersu
{
	public class ExpressionException : Exception
	{
		private int position;

		public ExpressionException(int pos, string message)
			 : base(message)
		{
			this.position = pos;
		}

		public int GetErrorPosition()
		{
			return this.position;
		}

		public void SetErrorPosition(int p)
		{
			position = p;
		}
	}
}
