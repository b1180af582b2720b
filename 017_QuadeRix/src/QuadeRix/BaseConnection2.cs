namespace QuadeRix
{
	/// <summary>The base of the query component RemoteConnection (its engine reports through IQueryWriter2 and IClientSession); it holds nothing of its own.</summary>
	internal abstract class BaseConnection2
	{
	}
}
