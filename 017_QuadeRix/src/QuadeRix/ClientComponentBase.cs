namespace QuadeRix
{
	/// <summary>The base of the client component RemoteClient (its DispositionNotifier engine reports through IClientSession); it holds nothing of its own.</summary>
	internal abstract class ClientComponentBase
	{
	}
}
