namespace QuadeRix
{
	/// <summary>The base of the wrapper ConnectionSettings6 (its MelmeTroSessionState engine reports through IClientSession and IDocumentWriter2); it holds nothing of its own.</summary>
	internal abstract class SessionBase3
	{
	}
}
