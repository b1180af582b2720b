namespace QuadeRix
{
	/// <summary>The base of the client component ConnectionFacade5 (its FileSender engine reports through IClientSession and IPacketWriter); it holds nothing of its own.</summary>
	internal abstract class ClientBase
	{
	}
}
