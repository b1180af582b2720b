/*
 * Exception with a fixed message, thrown when an enumeration runs out of elements.
 */
using System;

namespace FormulaEngine
{
	
	internal sealed class NoMoreElementsException : System.Exception
	{
		internal NoMoreElementsException():base("No more elements.")
		{
		}
	}
}
