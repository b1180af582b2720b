namespace SmtpOpsu
{
	/// <summary>Holds a shared state table that BlockCipherCore2's state loop reads; null until assigned.</summary>
	internal static class XteaEncryptor2
	{
		internal static char[] CharTable;
	}

	/// <summary>Holds a shared state table that ByteTransform's state loop reads; null until assigned.</summary>
	internal static class XteaDecryptor2
	{
		internal static char[] Base64Chars;
	}
}
