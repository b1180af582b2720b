using System;
using System.Globalization;

namespace SmtpOpsu
{
	internal sealed class XteaCore
	{
		internal static bool TryParseInt<T0, T1>(T0 a, NumberStyles c, T1 d, ref int e, int f, int g) where T0 : class where T1 : IFormatProvider
		{
			return int.TryParse(a as string, c, d, out e);
		}
	}
}
