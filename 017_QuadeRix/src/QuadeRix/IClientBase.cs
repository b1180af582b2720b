namespace QuadeRix
{
	/// <summary>
	/// The role MelmeTroClient2 takes as the owner of its IDoc connector, the type IdocConnector
	/// keeps its segment tracker under; nothing is called through it.
	/// </summary>
	internal interface IClientBase
	{
	}
}
