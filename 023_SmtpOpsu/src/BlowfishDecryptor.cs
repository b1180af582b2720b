namespace SmtpOpsu
{
	internal sealed class BlowfishDecryptor
	{
		internal static char[] ConvertToCharArray<T0>(T0 a, int c, int d) where T0 : class
		{
			return (a as string).ToCharArray();
		}
	}
}
