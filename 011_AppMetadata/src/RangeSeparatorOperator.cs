/*
 * Binary colon operator ranked 9 that has no evaluation of its own.
 */
using System;

namespace App.Metadata
{
	internal sealed class RangeSeparatorOperator : BinaryOperator
	{
        public override object Evaluate(object[] args, ScanOptions options)
		{
			// Any direct evaluation throws NotSupportedException.
			throw (new NotSupportedException());
		}

		public override string Symbol()
		{
			return ":";
		}

		public override int Precedence()
		{
			return 9;
		}
	}
}
