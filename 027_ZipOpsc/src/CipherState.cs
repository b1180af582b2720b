namespace ZipOpsc
{
	/// <summary>The key bytes and key length a ZIP encrypt transform keeps between blocks.</summary>
	internal sealed class CipherState
	{
		internal byte[] M;
		internal int F;
	}
}
