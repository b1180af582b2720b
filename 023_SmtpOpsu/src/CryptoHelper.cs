using System;

namespace SmtpOpsu
{
	internal sealed class CryptoHelper
	{
		internal static string GetExceptionMessage<T0>(T0 a, int c, int d) where T0 : Exception
		{
			return a.Message;
		}
	}
}
