using System.IO;

namespace SmtpOpsu
{
	internal sealed class StreamMath
	{
		internal static long h<T0>(T0 a, int c, int d) where T0 : Stream
		{
			return a.Position;
		}

		internal static long GetLength<T0>(T0 a, int c, int d) where T0 : Stream
		{
			return a.Length;
		}

		internal static long GetPosition<T0>(T0 a, int c, int d) where T0 : Stream
		{
			return a.Position;
		}
	}
}
