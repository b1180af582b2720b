/*
 * Binary comma operator ranked 7 that has no value of its own.
 */
using System;

namespace App.Metadata
{
	internal sealed class ArgumentSeparatorOperator : BinaryOperator
	{
        public override object Evaluate(object[] args, ScanOptions options)
		{
			// Any direct evaluation throws NotSupportedException.
			throw (new NotSupportedException());
		}

		public override string Symbol()
		{
			return ",";
		}

		public override int Precedence()
		{
			return 7;
		}
	}
}
