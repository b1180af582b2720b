namespace QuadeRix
{
	/// <summary>
	/// Static text helpers that only pass their argument through to other routines and cast the
	/// result to string.
	/// </summary>
	internal sealed class StringHelpers
	{
		public static string NormalizeString(string value)
		{
			return MelmeTro.core.j2cs.CHttpUtility.UrlEncode(value);
		}

		public static string DecodeBytes(byte[] data)
		{
			return MelmeTro.OftpportOps.SendEndResponse.EncodeData(data, 'ǚ', 439) as string;
		}

		public static string Tokenize(string value)
		{
			return RichTemplate.DecodeUrlText<string>(value, 'ʲ', 676) as string;
		}
	}
}
