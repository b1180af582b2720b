/*
 * Signals that ItemEnumerator.NextItem was called when no items were left.
 */
using System;

namespace SFTPConnector10U
{
	internal sealed class NoMoreElementsException : System.Exception
	{
		internal NoMoreElementsException()
		: base("No more elements.")
		{
		}
	}
	
}
