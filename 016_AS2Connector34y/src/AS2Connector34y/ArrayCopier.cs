/*
 * Copies a range of elements from one array to another by passing every argument unchanged to
 * Array.Copy.
 */
using System;

namespace AS2Connector34y
{
	internal sealed class ArrayCopier
	{
		internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}
	}
}
