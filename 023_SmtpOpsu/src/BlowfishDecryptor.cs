namespace SmtpOpsu
{
	internal sealed class BlowfishDecryptor
	{
		internal static void AddAllItems<T0, T1>(T0 a, T1 items, char c, int d) where T0 : System.Collections.ArrayList where T1 : System.Collections.ICollection { a.AddRange(items); }

		internal static char[] ConvertToCharArray<T0>(T0 a, int c, int d) where T0 : class
		{
			return (a as string).ToCharArray();
		}
	}
}
