using System;

namespace App.Operations
{
	/// <summary>
	/// Exception is thrown when attempting to retrieve an element from
	/// an ObjectEnumerator if there are no more elements.
	/// </summary>
	internal sealed class EndOfElementsException : System.Exception
	{
		internal EndOfElementsException()
			: base ("No more elements.")
		{

		}
	}
}
