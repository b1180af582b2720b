/*
 * Signals that a sequence has no more elements; ItemReader.ReadNext throws it. The nested classes
 * only hold fields.
 */
using System;

namespace AS2Connector34y
{
	internal sealed class EndOfSequenceException : Exception
	{
		internal EndOfSequenceException() : base("No more elements.")
		{
		}

		internal sealed class ParserContext
		{
			internal As2Receiver Handle;

			internal ParserContext()
			{
			}
		}

		internal sealed class ParserState
		{
			internal Int32 Position;
			internal Int32 Length;
			internal StreamBuffer Parent;

			internal ParserState()
			{
			}
		}
	}
}
