namespace QuadeRix
{
	/// <summary>
	/// The base of a component that wraps a handler; a handler keeps its owner only when the owner
	/// is one.
	/// </summary>
	public class ProxyBase
	{
	}
}
