/*
 * Static helpers that forward an array copy, set a symmetric cipher's feedback size and report the
 * runtime's string data offset.
 */
using System;

namespace SFTPConnector10U
{
	internal sealed class Utilities
	{
		internal static void CopyArray(System.Array source, int sourceIndex, System.Array destination, int destinationIndex, int length)
		{
			QuadeRix.ArrayCopyOps.i<System.Array, System.Array>(source, sourceIndex, destination, destinationIndex, length, 447, 423);
		}
		internal static void ConfigureCipher<T>(T cipher, int feedbackSize, int tag, char mark) where T : System.Security.Cryptography.SymmetricAlgorithm
		{
			// FeedbackSize is in bits, and the SymmetricAlgorithm setter rejects unsupported sizes
			// with CryptographicException.
			cipher.FeedbackSize = feedbackSize;
		}
		internal static int GetStringDataOffset(short tag, int mark)
		{
			// The byte distance from a string reference to its first character, as used with fixed
			// pointers.
			int offset = System.Runtime.CompilerServices.RuntimeHelpers.OffsetToStringData;
			
			return offset;
		}
	}
}
