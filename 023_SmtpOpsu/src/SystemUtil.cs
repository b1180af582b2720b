using System;
namespace SmtpOpsu
{
	
	internal sealed class SystemUtil
	{
		internal static void AppendByte<T0>(T0 a, byte value, int c, int d) where T0 : class { ((System.Text.StringBuilder)(object)a).Append(value); }

		internal static long GetUnixTimeMillis()
		{
			return (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
		}
		internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			if (length <= 0)
			{
				return;
			}
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}
	}
}
