namespace SmtpOpsu
{
	internal sealed class LineJoiner
	{
		internal static string W(string[] a, int c, int d)
		{
			return string.Concat(a);
		}
	}
}
