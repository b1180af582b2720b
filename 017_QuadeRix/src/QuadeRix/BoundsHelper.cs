using System;
using System.IO;

namespace QuadeRix
{
	internal static class BoundsHelper
	{
		/// <summary>
		/// Returns the larger of two positions (the end of a range, or the later of two matches).
		/// </summary>
		internal static int A(int first, int second, int key1, int key2)
		{
			return Math.Max(first, second);
		}

		/// <summary>
		/// Moves the stream to the given position.
		/// </summary>
		internal static void x<T0>(T0 stream, long position, char key1, int key2) where T0 : Stream
		{
			stream.Position = position;
		}

		internal static void SetPosition<T0>(T0 stream, long position, char key1, int key2) where T0 : Stream
		{
			stream.Position = position;
		}
	}
}
