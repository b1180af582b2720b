namespace SmtpOpsu
{
	internal sealed class TextNormalizer
	{
		internal static string H<T0>(T0 a, int c, int d) where T0 : class
		{
			return (a as string).Trim();
		}

		internal static string Normalize<T0>(T0 a, int c, int d) where T0 : class
		{
			return (a as string).Trim();
		}

		internal static string TrimText<T0>(T0 a, int c, int d) where T0 : class
		{
			return (a as string).Trim();
		}
	}
}
