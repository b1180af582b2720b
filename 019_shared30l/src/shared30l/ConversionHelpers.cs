/*
 * Holds two int constants and wrappers that return a DateTime's hour and an encoding's byte count
 * for a string, without reading their int arguments.
 */
using System;
using System.Text;
namespace shared30l
{
	internal sealed class ConversionHelpers
	{
		internal const int DefaultState = 0;
		internal const int AltState = 1;
		internal static int GetHour(ref DateTime time, int tokenA, int tokenB)
		{
			return time.Hour;
		}
		internal static int CountBytes(Encoding encoding, string text, int tokenA, int tokenB)
		{
			return encoding.GetByteCount(text);
		}
	}
}
