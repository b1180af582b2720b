namespace ZipOpsc
{
	/// <summary>The key and salt lengths, in bytes, that AesStrength keeps for an AES strength.</summary>
	internal sealed class StrengthParameters
	{
		internal int KeyLength;
		internal int SaltLength;
	}
}
