namespace FenreNix
{
	/// <summary>
	/// A position mark that a decoder's header holds; nothing reads it yet.
	/// </summary>
	internal sealed class Mark
	{
	}
}
