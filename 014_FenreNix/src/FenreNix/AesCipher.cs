namespace FenreNix
{
	/// <summary>
	/// The text helper that the certificate and key classes call to compare names without case.
	/// </summary>
	internal static class AesCipher
	{
		internal static string ToUpperText<T0>(T0 text, int key1, int key2) where T0 : class {
			return ((string) (object) text).ToUpper();
		}
	}
}
