/*
 * Holds stream state fields, with a static getter for a stream's length.
 */
using System.IO;

namespace EltaFen
{
	internal sealed class StreamInfo
	{
		/// <summary>
		/// Minus one is the starting position.
		/// </summary>
		internal int Position = -1;
		internal string Name = null, Text = null;
		internal bool IsCompressed = false;
		internal string Tag = null, Source = null;
		internal bool IsReady = false, IsClosed = false;
		public StreamInfo()
		{
		}

		/// <summary>
		/// Stream.Length throws NotSupportedException on streams that cannot seek.
		/// </summary>
		internal static long GetStreamLength<T0>(T0 stream, short code, char flag) where T0 : Stream
		{
			return stream.Length;
		}
	}


}
