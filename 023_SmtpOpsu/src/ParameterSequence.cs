namespace SmtpOpsu
{
	internal sealed class ParameterSequence
	{
		internal static object GetCurrentTimeZone(int c, char d) { return System.TimeZone.CurrentTimeZone; }

		internal static int ParseInt<T0>(T0 a, int c, int d) where T0 : class
		{
			return int.Parse(a as string);
		}
	}
}
