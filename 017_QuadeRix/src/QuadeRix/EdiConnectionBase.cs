namespace QuadeRix
{
	/// <summary>The base of the wrapper EdiConnection (its EdiConnectorSession engine reports through IParseListener); it holds nothing of its own.</summary>
	internal abstract class EdiConnectionBase
	{
	}
}
