using System;
namespace SmtpOpsu
{
	
	internal sealed class UnixTimeConverter
	{
		private static long epochMillis;
		static UnixTimeConverter()
		{
			TimeSpan timeSpan = new DateTime(1970, 1, 1) - new DateTime(1, 1, 1);
			UnixTimeConverter.epochMillis = timeSpan.Ticks / 10000L;
		}
		public static long ToUnixMillis(long ticks)
		{
			return new DateTime(ticks).Ticks / 10000L - UnixTimeConverter.epochMillis;
		}
	}
}
