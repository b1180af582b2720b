namespace SmtpOpsu
{
	internal sealed partial class SettingsEncoder
	{
		internal static bool TryParseNumber<T0>(T0 a, ref int c, int d, int e) where T0 : class
		{
			return int.TryParse(a as string, out c);
		}
	}
}
