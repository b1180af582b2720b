namespace HttpOpsl
{
	/// <summary>
	/// The record CertificateCollection keeps its parts in (Words); the IDEA cipher of this name, which
	/// other files here call, is not among the part's files.
	/// </summary>
	internal sealed class IdeaCore
	{
		internal sealed class KeyBlock
		{
			internal object Words;
		}
	}
}
