/*
 * Thrown when an enumeration is asked for an element past its end.
 */
using System;

namespace SFTPConnector10U
{
	internal sealed class EndOfElementsException : Exception
	{
		internal EndOfElementsException() : base ("No more elements.")
		{
		}
	}
}
