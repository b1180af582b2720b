namespace QuadeRix
{
	/// <summary>
	/// The role of the writer facades that own an EDI writer and hear its events (OutputConnection);
	/// nothing calls a member through it.
	/// </summary>
	internal interface OutputBase
	{
	}
}
