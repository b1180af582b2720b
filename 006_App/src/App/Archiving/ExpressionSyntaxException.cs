using System;

namespace App.Archiving {
	/// <summary>
	/// An expression or a command argument that cannot be read; the message says where.
	/// </summary>
	internal sealed class ExpressionSyntaxException : Exception {

		public ExpressionSyntaxException(string message) : base(message)
		{
		}
	}
}
