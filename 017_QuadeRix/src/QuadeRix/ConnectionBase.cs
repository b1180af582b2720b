namespace QuadeRix
{
	/// <summary>
	/// The common base of the public wrappers (ConnectionWrapper4, As4Connection). Each wrapper
	/// hands itself to the component it wraps as the owner, and the component calls the wrapper's
	/// own event members, so the base declares none.
	/// </summary>
	public abstract class ConnectionBase
	{
	}
}
