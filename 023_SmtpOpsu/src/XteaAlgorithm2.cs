using System.Text;

namespace SmtpOpsu
{
	internal sealed class XteaAlgorithm2
	{
		internal static object DecodeString<T0>(T0 a, byte[] c, int d, int e, int f, int g) where T0 : Encoding
		{
			return a.GetString(c, d, e);
		}
	}
}
