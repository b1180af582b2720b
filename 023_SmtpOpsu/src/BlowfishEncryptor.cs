using System.Collections;

namespace SmtpOpsu
{
	internal sealed class BlowfishEncryptor
	{
		internal static object GetArrayListItem<T0>(T0 a, int c, int d, int e) where T0 : ArrayList
		{
			return a[c];
		}
	}
}
