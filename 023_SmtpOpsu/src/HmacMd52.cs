using System.Text;

namespace SmtpOpsu
{
	internal sealed class HmacMd52
	{
		internal static object FormatValue<T0>(ref int a, T0 c, int d, int e) where T0 : class
		{
			return a.ToString(c as string);
		}

		internal static object EncodeToBytes<T0, T1>(T0 a, T1 c, int d, int e) where T0 : Encoding where T1 : class
		{
			return a.GetBytes(c as string);
		}
	}
}
