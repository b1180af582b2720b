namespace QuadeRix
{
	/// <summary>The base of the wrapper NntpComponent (its engine reports through ITransactionSink and IClientSession); it holds nothing of its own.</summary>
	internal abstract class NntpComponentBase
	{
	}
}
