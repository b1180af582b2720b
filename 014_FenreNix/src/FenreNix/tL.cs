namespace FenreNix
{
	/// <summary>
	/// An entry that a BIT STRING descriptor holds; nothing reads it yet.
	/// </summary>
	internal sealed class tL
	{
	}
}
